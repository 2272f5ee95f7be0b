// Stand-in for the suite's module base (Modules.BaseModule): the module class that the suite loads,
// the module controller that it hands a module, and the actions and side panels of a module.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config;
using Common.Data;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;

namespace Modules.BaseModule
{
	/// <summary>
	/// A module as the suite loads it: the suite makes it with a controller and asks it for its
	/// view model once.
	/// </summary>
	public abstract class Module
	{
		private BaseViewModel m_viewModel;

		protected Module(IModuleController moduleController, ModuleId moduleId)
		{
			ModuleController = moduleController;
			ModuleId = moduleId;
		}

		public IModuleController ModuleController { get; }

		/// <summary>
		/// The kind of session that the module keeps its data in.
		/// </summary>
		public ModuleId ModuleId { get; }

		public BaseViewModel ViewModel => m_viewModel ?? (m_viewModel = CreateViewModel());

		protected abstract BaseViewModel CreateViewModel();
	}

	/// <summary>
	/// The suite's side of a module: hardware, settings, the clients and the current visit.
	/// </summary>
	public class ModuleController : IModuleController
	{
		public ModuleController(IHardware hardware, SettingsManager settingsManager, Database database, SuiteConfiguration configuration)
		{
			Hardware = hardware;
			SettingsManager = settingsManager;
			Database = database;
			Configuration = configuration;
		}

		public IHardware Hardware { get; }

		public SettingsManager SettingsManager { get; }

		public IDatabase Database { get; }

		public IList<ISession> Sessions { get; } = new ObservableCollection<ISession>();

		public SuiteConfiguration Configuration { get; }

		/// <summary>
		/// The current visit's session of the module; a new one is added to the selected client
		/// when there is none.
		/// </summary>
		public ISession OpenSession(ModuleId moduleId)
		{
			var session = Sessions.FirstOrDefault(s => s.ModuleId == moduleId);
			if (session == null && Database.SelectedClient != null)
			{
				session = new Session(moduleId, DateTime.Now);
				Sessions.Add(session);
				Database.SelectedClient.Sessions.Add(session);
			}
			return session;
		}
	}
}

namespace Modules.BaseModule.ViewModels.Common
{
	/// <summary>
	/// A button of the module's or a test's toolbar.
	/// </summary>
	public class BaseAction
	{
		public BaseAction(string title, ICommand command, object icon)
		{
			Title = title;
			Command = command;
			Icon = icon;
		}

		public string Title { get; }

		public ICommand Command { get; }

		public object Icon { get; }
	}

	/// <summary>
	/// A panel beside a test's view, chosen by its icon.
	/// </summary>
	public class BaseSidePanel
	{
		public BaseSidePanel(object icon, FrameworkElement view, bool canHide = true)
		{
			Icon = icon;
			View = view;
		}

		public object Icon { get; }

		public FrameworkElement View { get; }
	}
}
