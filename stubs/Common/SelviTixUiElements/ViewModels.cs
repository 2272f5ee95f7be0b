// Stand-in for the suite's UI elements (Common.SelviTixUiElements): the audiogram, its curves and
// legends, the outputs and masking-signal choices, and the audiometry data editor. The audiogram
// is drawn as plain text; the suite's renderer is not rebuilt.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
	/// <summary>
	/// The commands of a legend entry.
	/// </summary>
	public class LegendCommands
	{
		public LegendCommands(ICommand deleteCommand, ICommand copyToOppositeCommand, ICommand editCommand, ICommand showCommand)
		{
			DeleteCommand = deleteCommand;
			CopyToOppositeCommand = copyToOppositeCommand;
		}

		public ICommand DeleteCommand { get; }

		public ICommand CopyToOppositeCommand { get; }
	}

	/// <summary>
	/// One output of the audiometer to choose.
	/// </summary>
	public class OutputViewModel
	{
		public OutputViewModel(ITransducer transducer)
		{
			Transducer = transducer;
		}

		public ITransducer Transducer { get; }

		public OutputType OutputType => Transducer.OutputType;

		public override string ToString() => Transducer.Name;
	}

	/// <summary>
	/// The outputs to choose from, and the one chosen.
	/// </summary>
	public class OutputsViewModel : PropertyChangeHelper
	{
		private OutputViewModel m_selectedOutputViewModel;

		public OutputsViewModel(TransducerSettings transducerSettings, IEarsideController earsideController, ICommand outputSetupCommand)
		{
			AvailableOutputs = transducerSettings.Transducers.Select(t => new OutputViewModel(t)).ToList();
			OutputSetupCommand = outputSetupCommand;
		}

		public IList<OutputViewModel> AvailableOutputs { get; }

		public OutputViewModel SelectedOutputViewModel
		{
			get => m_selectedOutputViewModel;
			set => SetProperty(value, ref m_selectedOutputViewModel);
		}

		public ICommand OutputSetupCommand { get; set; }

		/// <summary>
		/// The chosen transducer to the given ear.
		/// </summary>
		public OutputChannel CreateOutputChannel(Earside earside) => new OutputChannel(SelectedOutputViewModel?.Transducer, earside);
	}

	public class MaskingSignalViewModel
	{
		public MaskingSignalViewModel(SignalType signalType)
		{
			SignalType = signalType;
		}

		public SignalType SignalType { get; }

		public override string ToString() => SignalType.ToString();
	}

	/// <summary>
	/// The masking signals to choose from, and the one chosen.
	/// </summary>
	public class MaskingSignalsViewModel : PropertyChangeHelper
	{
		private MaskingSignalViewModel m_selectedMaskingSignalViewModel;

		public MaskingSignalsViewModel(IList<SignalType> signalTypes, CustomSignalManager customSignalManager, CustomSignalType customSignalType)
		{
			MaskingSignals = signalTypes.Select(s => new MaskingSignalViewModel(s)).ToList();
			m_selectedMaskingSignalViewModel = MaskingSignals.FirstOrDefault();
		}

		public IList<MaskingSignalViewModel> MaskingSignals { get; }

		public MaskingSignalViewModel SelectedMaskingSignalViewModel
		{
			get => m_selectedMaskingSignalViewModel;
			set => SetProperty(value, ref m_selectedMaskingSignalViewModel);
		}
	}

	/// <summary>
	/// The user's own signals; the stand-in has none to offer.
	/// </summary>
	public class CustomSignalManager
	{
	}
}

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
	using global::Common.SelviTixUiElements.Module.ViewModels.Common;

	/// <summary>
	/// One curve as the audiogram shows it.
	/// </summary>
	public class AudiogramCurveViewModel : PropertyChangeHelper
	{
		private Color? m_color;
		private bool m_isHighlighted;

		public AudiogramCurveViewModel(AudiometryCurveData curve, AudSettings audSettings, IAudiometryDataViewModel dataViewModel = null)
		{
			AudiometryCurveData = curve;
		}

		public AudiometryCurveData AudiometryCurveData { get; }

		public Color? Color
		{
			get => m_color;
			set => SetProperty(value, ref m_color);
		}

		public bool IsHighlighted
		{
			get => m_isHighlighted;
			set => SetProperty(value, ref m_isHighlighted);
		}

		public bool CanCopyToOpposite { get; set; } = true;

		public bool CanEdit { get; set; } = true;

		public override string ToString() => AudiometryCurveData.ToString();
	}

	/// <summary>
	/// A legend entry: a curve and the commands that act on it.
	/// </summary>
	public class AudiogramLegendViewModel
	{
		public AudiogramLegendViewModel(AudiogramCurveViewModel curve, LegendCommands commands)
		{
			AudiogramCurveViewModel = curve;
			Commands = commands;
		}

		public AudiogramCurveViewModel AudiogramCurveViewModel { get; }

		public AudiogramCurveViewModel CurveViewModel => AudiogramCurveViewModel;

		public LegendCommands Commands { get; }

		public override string ToString() => AudiogramCurveViewModel.ToString();
	}

	/// <summary>
	/// One audiogram (left, right or both ears); its view lists the curves handed to it.
	/// </summary>
	public class AudiogramGraphViewModel : BaseViewModel
	{
		private AudioMode m_audioMode;

		public AudiogramGraphViewModel(Earside earside, IAudiometryTestModel model, IAudiometryDataViewModel dataViewModel, IAudiometryStoreViewModel storeViewModel)
		{
			Earside = earside;
		}

		public Earside Earside { get; }

		public bool UseMaskingCursor { get; set; }

		/// <summary>
		/// Drawn small, without the cursor.
		/// </summary>
		public bool AsIcon { get; set; }

		public AudioMode AudioMode
		{
			get => m_audioMode;
			set => SetProperty(value, ref m_audioMode);
		}
	}

	/// <summary>
	/// Shows an audiogram as text: its ear, then the curves and overlays of that ear, a line each.
	/// </summary>
	public class AudiogramControl : StackPanel
	{
		public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(nameof(Graph), typeof(AudiogramGraphViewModel), typeof(AudiogramControl), new PropertyMetadata(Refresh));

		public static readonly DependencyProperty CurvesProperty = DependencyProperty.Register(nameof(Curves), typeof(IList), typeof(AudiogramControl), new PropertyMetadata(Refresh));

		public static readonly DependencyProperty OverlaysProperty = DependencyProperty.Register(nameof(Overlays), typeof(IList), typeof(AudiogramControl), new PropertyMetadata(Refresh));

		private readonly ItemsControl m_curves = List();
		private readonly ItemsControl m_overlays = List();

		public AudiogramControl()
		{
			var title = new TextBlock { FontWeight = FontWeights.Bold };
			title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Graph) + "." + nameof(AudiogramGraphViewModel.Earside)) { Source = this });
			Children.Add(title);
			Children.Add(m_curves);
			Children.Add(m_overlays);
		}

		public AudiogramGraphViewModel Graph
		{
			get => (AudiogramGraphViewModel)GetValue(GraphProperty);
			set => SetValue(GraphProperty, value);
		}

		/// <summary>
		/// The curves, a list of AudiogramCurveViewModel.
		/// </summary>
		public IList Curves
		{
			get => (IList)GetValue(CurvesProperty);
			set => SetValue(CurvesProperty, value);
		}

		public IList Overlays
		{
			get => (IList)GetValue(OverlaysProperty);
			set => SetValue(OverlaysProperty, value);
		}

		private static void Refresh(DependencyObject control, DependencyPropertyChangedEventArgs args)
		{
			var audiogram = (AudiogramControl)control;
			audiogram.m_curves.ItemsSource = audiogram.OfThisEar(audiogram.Curves);
			audiogram.m_overlays.ItemsSource = audiogram.OfThisEar(audiogram.Overlays);
		}

		private ListCollectionView OfThisEar(IList curves)
		{
			return curves == null ? null : new ListCollectionView(curves)
			{
				Filter = curve => Graph == null || ((AudiogramCurveViewModel)curve).AudiometryCurveData.Earside.IsIntersected(Graph.Earside)
			};
		}

		/// <summary>
		/// A line a curve: its ear, then its points as they come.
		/// </summary>
		private static ItemsControl List()
		{
			var name = new FrameworkElementFactory(typeof(TextBlock));
			name.SetBinding(TextBlock.TextProperty, new Binding(nameof(AudiogramCurveViewModel.AudiometryCurveData) + "." + nameof(AudiometryCurveData.Earside)));
			var points = new FrameworkElementFactory(typeof(ItemsControl));
			points.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(AudiogramCurveViewModel.AudiometryCurveData)));
			points.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
			var line = new FrameworkElementFactory(typeof(StackPanel));
			line.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			line.AppendChild(name);
			line.AppendChild(points);
			return new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = line } };
		}
	}

	/// <summary>
	/// Edits the points of a data set's curves.
	/// </summary>
	public class AudiometryDataEditorViewModel : BaseDialogViewModel
	{
		private AudiometryCurveData m_selectedCurve;

		public AudiometryDataEditorViewModel(AudiometryDataSet dataSet, AudiometryCurveData curve)
		{
			DataSet = dataSet;
			m_selectedCurve = curve ?? dataSet.FirstOrDefault();
			Title = "Data editor";
			Buttons = new List<DialogButton> { new DialogButton(ButtonType.Close) };
		}

		public AudiometryDataSet DataSet { get; }

		public AudiometryCurveData SelectedCurve
		{
			get => m_selectedCurve;
			set => SetProperty(value, ref m_selectedCurve);
		}

		public Earside SelectedEarside { get; set; }

		public ITransducer SelectedTransducer { get; set; }

		public ThresholdType SelectedThresholdType { get; set; }

		public bool ShowHighFrequencies { get; set; }

		protected override FrameworkElement GenerateView()
		{
			var curves = new ComboBox { ItemsSource = DataSet };
			curves.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedCurve)));
			var points = new DataGrid { AutoGenerateColumns = true, CanUserAddRows = true, MinHeight = 200 };
			points.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(SelectedCurve)));
			var view = new DockPanel { DataContext = this, MinWidth = 400 };
			DockPanel.SetDock(curves, Dock.Top);
			view.Children.Add(curves);
			view.Children.Add(points);
			return view;
		}
	}
}
