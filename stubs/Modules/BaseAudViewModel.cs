// Stand-in for the suite's audiometry module base (Modules.AudBaseModule): the module view model
// with its tests, the shown-tests filter, activation, setup and toolbar, and the module's view.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Common.Config;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// The audiometer's shared parts.
	/// </summary>
	public class AudCore
	{
		public CustomSignalManager CustomSignalManager { get; } = new CustomSignalManager();
	}

	/// <summary>
	/// A module's view model: its tests (those that the shown-tests list names are offered), the
	/// ear, the outputs, the toolbar and the setup.
	/// </summary>
	public class BaseAudViewModel : BaseViewModel, IEarsideController
	{
		protected readonly Module m_module;
		protected readonly IModuleController m_moduleController;
		protected readonly OutputsViewModel m_outputsViewModel;
		protected readonly ObservableCollection<BaseAction> m_actions = new ObservableCollection<BaseAction>();
		protected readonly WindowsPositionSettings m_windowsPositionSettings;
		protected IHardware m_hardware;
		protected FrameworkElement m_tools;

		private ShownTestSettings m_shownTestSettings;
		private ITest m_selectedTest;
		private ISetup m_generalSetup;
		private ISetup m_selectedSetup;
		private Earside m_earside;
		private bool m_isActive;
		private bool m_isSetupShown;
		private bool m_actionsAdded;

		public BaseAudViewModel(Module module)
		{
			m_module = module;
			m_moduleController = module.ModuleController;
			m_hardware = m_moduleController.Hardware;
			AudSettings = m_moduleController.SettingsManager.GetSetting<AudSettings>();
			m_windowsPositionSettings = m_moduleController.SettingsManager.GetSetting<WindowsPositionSettings>();
			m_outputsViewModel = new OutputsViewModel(AudSettings.GeneralAudSettings.TransducerSettings, this, null);
			Tests.CollectionChanged += (sender, args) => UpdateShownTests();
			SetupCommand = new ManualCommand(() => ShowSetup(!IsSetupShown));
		}

		public IModuleController ModuleController => m_moduleController;

		public AudSettings AudSettings { get; }

		public AudCore AudCore { get; } = new AudCore();

		public virtual IHardware Hardware
		{
			get => m_hardware;
			protected set => m_hardware = value;
		}

		public OutputsViewModel OutputsViewModel => m_outputsViewModel;

		public InputCalibrationSettings InputCalibrationSettings => AudSettings.InputCalibrationSettings;

		public IEarsideController EarsideController => this;

		public Earside Earside
		{
			get => m_earside;
			set => SetProperty(value, ref m_earside);
		}

		/// <summary>
		/// Every test of the module.
		/// </summary>
		public ObservableCollection<ITest> Tests { get; } = new ObservableCollection<ITest>();

		/// <summary>
		/// The tests offered: those that the shown-tests list names.
		/// </summary>
		public ObservableCollection<ITest> ShownTests { get; } = new ObservableCollection<ITest>();

		public ShownTestSettings ShownTestSettings
		{
			get => m_shownTestSettings;
			set
			{
				if (m_shownTestSettings != null) m_shownTestSettings.TestsToShow.CollectionChanged -= OnTestsToShowCollectionChanged;
				m_shownTestSettings = value;
				if (m_shownTestSettings != null) m_shownTestSettings.TestsToShow.CollectionChanged += OnTestsToShowCollectionChanged;
				UpdateShownTests();
			}
		}

		public ITest SelectedTest
		{
			get => m_selectedTest;
			set
			{
				var oldTest = m_selectedTest;
				if (!SetProperty(value, ref m_selectedTest)) return;
				if (IsActive)
				{
					oldTest?.Deactivate(false);
					m_selectedTest?.Activate();
				}
				OnTestSelected(oldTest, m_selectedTest);
			}
		}

		public IObservableCollection<BaseAction> Actions => m_actions;

		/// <summary>
		/// The module's toolbar, made with the actions.
		/// </summary>
		public FrameworkElement Tools => m_tools;

		public bool IsActive
		{
			get => m_isActive;
			private set => SetProperty(value, ref m_isActive);
		}

		public bool IsSetupShown
		{
			get => m_isSetupShown;
			private set => SetProperty(value, ref m_isSetupShown);
		}

		public ISetup SelectedSetup
		{
			get => m_selectedSetup;
			private set => SetProperty(value, ref m_selectedSetup);
		}

		/// <summary>
		/// Shows the setup, or the tests again.
		/// </summary>
		public ManualCommand SetupCommand { get; }

		public virtual void Activate()
		{
			ActivateHardware(false);
			if (!m_actionsAdded)
			{
				m_actionsAdded = true;
				AddActionButtons();
				OnPropertyChanged(nameof(Tools));
			}
			m_moduleController.OpenSession(m_module.ModuleId);
			IsActive = true;
			if (SelectedTest == null) SelectedTest = ShownTests.FirstOrDefault();
			else SelectedTest.Activate();
		}

		public virtual void Deactivate()
		{
			if (IsSetupShown) ShowSetup(false);
			SelectedTest?.Deactivate(false);
			IsActive = false;
		}

		/// <summary>
		/// Adds the hardware's own buttons to the toolbar; the stand-in's hardware has none.
		/// </summary>
		protected virtual void AddActionButtons()
		{
		}

		protected virtual void ActivateHardware(bool suspended)
		{
			Hardware = m_moduleController.Hardware;
		}

		protected virtual void OnTestSelected(ITest oldTest, ITest newTest)
		{
		}

		protected virtual void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			UpdateShownTests();
		}

		/// <summary>
		/// Shows the setup with the page given (the general one by default), or hides it and saves
		/// the settings. The selected test is told either way.
		/// </summary>
		protected virtual void ShowSetup(bool show, ISetup selectedSetup = null)
		{
			if (show)
			{
				if (m_generalSetup == null) m_generalSetup = GenerateGeneralSetup();
				SelectedSetup = selectedSetup ?? m_generalSetup;
			}
			else
			{
				m_moduleController.SettingsManager.Save();
			}
			IsSetupShown = show;
			SelectedTest?.OnSetup(show);
		}

		protected virtual ISetup GenerateGeneralSetup()
		{
			return null;
		}

		protected override FrameworkElement GenerateView()
		{
			return new ModuleView { DataContext = this };
		}

		private void UpdateShownTests()
		{
			var shown = Tests.Where(t => m_shownTestSettings == null || m_shownTestSettings.TestsToShow.Contains(t.TestId)).ToList();
			ShownTests.Clear();
			ShownTests.AddRange(shown);
			if (SelectedTest != null && !shown.Contains(SelectedTest)) SelectedTest = shown.FirstOrDefault();
		}
	}

	/// <summary>
	/// The module's page: the tests offered, the setup button, the selected test's actions, side
	/// panels and view, or the setup page while it is shown. Keys go to the selected test.
	/// </summary>
	public class ModuleView : DockPanel
	{
		public ModuleView()
		{
			var tests = new ComboBox { DisplayMemberPath = nameof(ITest.Title), MinWidth = 200 };
			tests.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(BaseAudViewModel.ShownTests)));
			tests.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(BaseAudViewModel.SelectedTest)));
			var setup = new ToggleButton { Content = "Setup", Margin = new Thickness(8, 0, 8, 0) };
			setup.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(BaseAudViewModel.IsSetupShown)) { Mode = BindingMode.OneWay });
			setup.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(BaseAudViewModel.SetupCommand)));
			var actions = new ItemsControl { ItemTemplate = ActionTemplate(), ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))) };
			actions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedTest.Actions"));
			var top = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
			top.Children.Add(tests);
			top.Children.Add(setup);
			top.Children.Add(actions);
			SetDock(top, Dock.Top);
			Children.Add(top);

			var panelHeader = new FrameworkElementFactory(typeof(ContentPresenter));
			panelHeader.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BaseSidePanel.Icon)));
			var panelContent = new FrameworkElementFactory(typeof(ContentPresenter));
			panelContent.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BaseSidePanel.View)));
			var sidePanels = new TabControl { Width = 300, TabStripPlacement = Dock.Left, ItemTemplate = new DataTemplate { VisualTree = panelHeader }, ContentTemplate = new DataTemplate { VisualTree = panelContent } };
			sidePanels.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedTest.SidePanels"));
			sidePanels.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedTest.ActiveSidePanel"));
			SetDock(sidePanels, Dock.Left);
			Children.Add(sidePanels);

			var visible = new BooleanToVisibilityConverter();
			var page = new Grid();
			var test = new ContentControl();
			test.SetBinding(ContentControl.ContentProperty, new Binding("SelectedTest.View"));
			test.SetBinding(VisibilityProperty, new Binding(nameof(BaseAudViewModel.IsSetupShown)) { Converter = new InvertedVisibility() });
			var setupPage = new ContentControl();
			setupPage.SetBinding(ContentControl.ContentProperty, new Binding("SelectedSetup.View"));
			setupPage.SetBinding(VisibilityProperty, new Binding(nameof(BaseAudViewModel.IsSetupShown)) { Converter = visible });
			page.Children.Add(test);
			page.Children.Add(setupPage);
			Children.Add(page);

			Focusable = true;
			PreviewKeyDown += OnKeyDown;
			PreviewKeyUp += OnKeyUp;
		}

		private static DataTemplate ActionTemplate()
		{
			var button = new FrameworkElementFactory(typeof(Button));
			button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(BaseAction.Title)));
			button.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(BaseAction.Command)));
			button.SetValue(MarginProperty, new Thickness(2));
			return new DataTemplate { VisualTree = button };
		}

		/// <summary>
		/// The suite's keys, taken before the focused control (but a text box) gets them: space
		/// tests, Enter is the child's response, Escape stops, L R C A reward on the left, right,
		/// center or all screens, S stops the reward, arrows change the frequency, H and N record
		/// heard and not heard, Delete deletes the point.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			Commands? command = null;
			switch (e.Key)
			{
				case Key.Space: command = Commands.TestButton; break;
				case Key.T: command = Commands.Test; break;
				case Key.Enter: command = Commands.PatientResponded; break;
				case Key.Escape: command = Commands.StopTest; break;
				case Key.L: command = Commands.PlayVideoLeftScreen; break;
				case Key.R: command = Commands.PlayVideoRightScreen; break;
				case Key.C: command = Commands.PlayVideoCenterScreen; break;
				case Key.A: command = Commands.PlayVideoAllScreens; break;
				case Key.S: command = Commands.StopVideo; break;
				case Key.Up: command = Commands.IncreaseFrequency; break;
				case Key.Down: command = Commands.DecreaseFrequency; break;
				case Key.H: command = Commands.ReverseRecord; break;
				case Key.N: command = Commands.ForwardRecord; break;
				case Key.Delete: command = Commands.DeleteData; break;
			}
			Execute(e, command);
		}

		/// <summary>
		/// Releasing space releases the test button.
		/// </summary>
		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			Execute(e, e.Key == Key.Space ? Commands.ReverseInterrupt : (Commands?)null);
		}

		private void Execute(KeyEventArgs e, Commands? command)
		{
			var test = (DataContext as BaseAudViewModel)?.SelectedTest;
			if (command == null || test == null || !test.IsActive || e.OriginalSource is TextBox) return;
			e.Handled = test.CommandExecuter(command.Value);
		}

		private class InvertedVisibility : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
				value is true ? Visibility.Collapsed : Visibility.Visible;

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
				throw new System.NotSupportedException();
		}
	}
}
