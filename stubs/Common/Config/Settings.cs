// Stand-in for the suite's settings (Common.Config): the settings base class, the settings manager
// that loads and saves them as JSON, and the shown-tests list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config
{
	/// <summary>
	/// Base of a settings object that the settings manager stores as one JSON file.
	/// </summary>
	public class RootSettings : PropertyChangeHelper
	{
	}

	/// <summary>
	/// Loads each settings type once from its JSON file and saves them back.
	/// </summary>
	public class SettingsManager
	{
		private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings
		{
			// Stored values replace the defaults that a constructor or a lazy getter made, rather
			// than being added to them.
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Formatting = Formatting.Indented
		};

		private readonly Dictionary<Type, RootSettings> m_settings = new Dictionary<Type, RootSettings>();

		/// <param name="folder">Where the settings files are kept.</param>
		/// <param name="userName">The user whose [UserSpecific] settings are used.</param>
		public SettingsManager(string folder, string userName)
		{
			Folder = folder;
			UserName = userName;
		}

		public string Folder { get; }

		public string UserName { get; }

		/// <summary>
		/// The settings of type T: loaded from their file the first time, defaults without one.
		/// </summary>
		public T GetSetting<T>() where T : RootSettings, new()
		{
			lock (m_settings)
			{
				if (!m_settings.TryGetValue(typeof(T), out var settings))
				{
					var path = GetPath(typeof(T));
					settings = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), s_jsonSettings) : new T();
					m_settings[typeof(T)] = settings;
				}
				return (T)settings;
			}
		}

		/// <summary>
		/// Writes every settings object loaded so far to its file.
		/// </summary>
		public void Save()
		{
			lock (m_settings)
			{
				foreach (var settings in m_settings.Values)
				{
					var path = GetPath(settings.GetType());
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllText(path, JsonConvert.SerializeObject(settings, s_jsonSettings));
				}
			}
		}

		/// <summary>
		/// [UserSpecific] settings are kept in the user's own folder.
		/// </summary>
		public string GetPath(Type type)
		{
			var userSpecific = type.GetCustomAttributes(typeof(UserSpecificAttribute), true).Any();
			return Path.Combine(userSpecific ? Path.Combine(Folder, UserName) : Folder, type.Name + ".json");
		}
	}
}

namespace Common.Config.TestSettings.Common
{
	/// <summary>
	/// The tests that a module offers.
	/// </summary>
	public class ShownTestSettings : PropertyChangeHelper
	{
		public ShownTestSettings()
		{
		}

		public ShownTestSettings(params TestId[] testsToShow)
		{
			TestsToShow.AddRange(testsToShow);
		}

		public ObservableCollection<TestId> TestsToShow { get; set; } = new ObservableCollection<TestId>();
	}

	/// <summary>
	/// The outputs that a default output setting can take.
	/// </summary>
	public static class AvailableOutputsHelper
	{
		public static IEnumerable<OutputType> AvailableOutputs => Enum.GetValues(typeof(OutputType)).Cast<OutputType>();
	}
}
