using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Common.Config;
using Common.Data;
using Common.Hardware;
using Common.SuiteTools;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule;

namespace VRAExample
{
	/// <summary>
	/// Does the suite's part in starting the VRA module: a module controller with simulated
	/// hardware, one client and settings of its own, the module made through its module class, and
	/// its view with the toolbar in the main window, active while the window is open.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			var database = new Database();
			var client = new Client { Name = "Example child" };
			database.Clients.Add(client);
			database.SelectedClient = client;
			var settings = new SettingsManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VRA example"), Environment.UserName);
			var controller = new ModuleController(new AudiometerHardware(true), settings, database, SuiteProps.Configuration);

			var application = new Application();
			var module = (BaseAudViewModel)new Modules.VROAModule.VROAModule(controller).ViewModel;
			var toolbar = new ContentControl();
			toolbar.SetBinding(ContentControl.ContentProperty, nameof(BaseAudViewModel.Tools));
			DockPanel.SetDock(toolbar, Dock.Top);
			var window = new Window
			{
				Title = "VRA",
				Width = 1200,
				Height = 800,
				DataContext = module,
				Content = new DockPanel { Children = { toolbar, module.View } }
			};
			window.Loaded += (sender, args) =>
			{
				SuiteProps.Configuration.MainWindowHandle = new WindowInteropHelper(window).Handle;
				module.Activate();
			};
			window.Closing += (sender, args) => module.Deactivate();
			application.Run(window);
		}
	}
}
