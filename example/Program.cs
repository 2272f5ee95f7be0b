using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Common.Config;
using Common.Config.TestSettings.Aud.Common;
using Common.Data;
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.Hardware;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule;

namespace VRAExample
{
	/// <summary>
	/// Does the suite's part in starting the VRA module: a module controller with simulated
	/// hardware, one client with an earlier visit and settings of its own, the module made through
	/// its module class once the application runs, and its view with the toolbar in the main
	/// window, active while the window is open.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			var database = new Database();
			var client = new Client { Name = "Example child" };
			client.Sessions.Add(EarlierSession());
			database.Clients.Add(client);
			database.SelectedClient = client;
			var settings = new SettingsManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VRA example"), Environment.UserName);
			var controller = new ModuleController(new AudiometerHardware(true), settings, database, SuiteProps.Configuration);

			var application = new Application();
			// The suite makes its modules on the running UI thread, so that their commands and
			// collections report their changes there.
			application.Startup += (_, _) =>
			{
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
				window.Show();
			};
			application.Run();
		}

		/// <summary>
		/// The client's visit of last week, as the suite's database holds it: a curve of each test,
		/// and the VROA test's log.
		/// </summary>
		private static Session EarlierSession()
		{
			var transducer = new TransducerSettings().Transducers[0];
			var traditional = new VROADataSet(TestId.VRAConditioningTraditional)
			{
				new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.AC, TransducerData = new TransducerData(transducer, Earside.Left) }
			};
			traditional[0].AddRange(new AudiometryDataPoint { Frequency = 500, Level = 40 }, new AudiometryDataPoint { Frequency = 1000, Level = 35 },
				new AudiometryDataPoint { Frequency = 2000, Level = 45 });
			var vroa = new VROADataSet(TestId.VROA)
			{
				new AudiometryCurveData { Earside = Earside.Right, ThresholdType = ThresholdType.Standard, TransducerData = new TransducerData(transducer, Earside.Right) }
			};
			vroa[0].AddRange(new AudiometryDataPoint { Frequency = 1000, Level = 30, Status = AudStatus.Response }, new AudiometryDataPoint { Frequency = 4000, Level = 50, Status = AudStatus.Response });
			vroa.TestLogData.Add("VRA test started\n");
			vroa.TestLogData.Add("RIGHT 1 kHz @ 30 dB: response\n");
			return new Session(ModuleId.VROA, DateTime.Now.AddDays(-7)) { traditional, vroa };
		}
	}
}
