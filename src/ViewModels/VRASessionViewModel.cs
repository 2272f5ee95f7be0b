/*
 * Presents one session's audiometry curves as legend entries, built from the session's entry for
 * the given test. It tracks shown, preview, visibility and highlight flags, and can recolor all
 * its curves at once. Visibility is derived from the shown and preview flags, and highlighting
 * from preview. A reset of the session's collection rebuilds the curves and notifies bindings, and
 * a log command is offered for some tests.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.VROAModule.ViewModels
{
    public class VRASessionViewModel : PropertyChangeHelper, INotifyPropertyChanged
    {
        #region Private Members

        private readonly ISession m_session;
        private readonly AudSettings m_audSettings;
        private readonly TestId m_testId;

        private bool m_isShown;
        private Color? m_overrideColor;
        private bool m_isPreview;
        private bool m_isVisible;
        private bool m_isHighlighted;

        /// <summary>
        /// Holds the legend entries for this session's curves; it is cleared and refilled whenever
        /// the session collection is reset.
        /// </summary>
        private readonly List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();

        #endregion

        #region Constructor
        internal VRASessionViewModel(ISession session, AudSettings audSettings, TestId testId, System.Action<ISession> viewLog)
        {
            m_session = session;
            m_audSettings = audSettings;
            m_testId = testId;

            // FirstOrDefault yields null when no entry has this test, and the cast keeps null, so
            // such a session gets no curves. An entry that is found must be an enumerable of curve
            // data, or the cast throws.
            IEnumerable<AudiometryCurveData> audiometry = (IEnumerable<AudiometryCurveData>)m_session.FirstOrDefault(n => n.TestId == testId);
            if (audiometry != null)
            {
                foreach (AudiometryCurveData curve in audiometry)
                {
                    // Curves start gray; OverrideColor is still null at this point, so no override
                    // applies yet.
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null) {Color = Colors.Gray}, null));
                }
            }

            // The log command exists only for playlist and VROA sessions when a viewer callback was
            // given; otherwise ViewLogCommand stays null.
            if ((testId ==  TestId.PlaylistTest || testId == TestId.VROA) && viewLog != null)
            {
                ViewLogCommand = new ManualCommand(() =>
                {
                    viewLog(m_session);
                });
            }

            m_session.CollectionChanged += OnSessionCollectionChanged;
        }

        private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only a Reset is handled; adds or removes in the session leave the curves as they
            // were built.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                m_curves.Clear();
                // Rebuilds from the entry of the test the constructor used, in the OverrideColor when
                // one is set and otherwise in gray.
                IEnumerable<AudiometryCurveData> audiometry = (IEnumerable<AudiometryCurveData>)m_session.FirstOrDefault(n => n.TestId ==  m_testId);
                if (audiometry != null)
                {
                    foreach (AudiometryCurveData curve in audiometry)
                    {
                        m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null) { Color = m_overrideColor ?? Colors.Gray }, null));
                    }
                }
                // m_curves is a plain List, so bindings see the rebuilt curves only through this
                // notification.
                OnPropertyChanged("Curves");
            }
        }

        #endregion

        #region Public Properties
        public string Title => m_session.ToString();

        public bool IsShown
        {
            get => m_isShown;
            set
            {
                if (SetProperty(value, ref m_isShown))
                {
                    // Visibility is shown OR preview: shown false and preview true gives visible
                    // true, and it turns false only when both are false.
                    IsVisible = m_isShown || m_isPreview;
                }
            }
        }

        public bool IsPreview
        {
            get => m_isPreview;
            set
            {
                // Both branches recompute visibility the same way; highlighting simply follows the
                // preview flag.
                if (SetProperty(value, ref m_isPreview))
                {
                    if (m_isPreview)
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = true;
                    }
                    else
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = false;
                    }
                }
            }
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set => SetProperty(value, ref m_isVisible);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }

        public IEnumerable<AudiogramLegendViewModel> Curves => m_curves;

        public Color? OverrideColor
        {
            get => m_overrideColor;

            set
            {
                // An unchanged value returns early, so the curves are not touched and no
                // notification is raised.
                if(m_overrideColor == value)
                {
                    return;
                }

                m_overrideColor = value;
                // The new color, null included, is pushed to every existing curve; curves rebuilt
                // later on a reset read it from m_overrideColor.
                foreach(AudiogramLegendViewModel curve in m_curves)
                {
                    curve.AudiogramCurveViewModel.Color = m_overrideColor;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read builds a new delegate that sets IsPreview, so a caller can toggle preview
        /// without a binding.
        /// </summary>
        public System.Action<bool> PreviewSession => isPreview => { IsPreview = isPreview; };

        public ICommand ViewLogCommand { get; }
        #endregion

    }
}
