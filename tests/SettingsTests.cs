/*
 * Tests how SettingsManager loads and saves the module's settings. Each test uses its own
 * temporary folder and the user "tester". Store writes JSON where the manager looks for a type, so
 * GetSetting reads it as stored settings.
 */
using System;
using System.IO;
using System.Linq;
using Common.Config;
using Common.Interfaces.Enums;
using Modules.VROAModule.ViewModels.Setup;
using Xunit;

namespace VROAModule.Tests
{
	public class SettingsTests
	{
		private readonly SettingsManager m_manager = new SettingsManager(Path.Combine(Path.GetTempPath(), "vra-settings-" + Guid.NewGuid().ToString("N")), "tester");

		private void Store<T>(string json)
		{
			var path = m_manager.GetPath(typeof(T));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, json);
		}

		[Fact]
		public void LegacyScreenNamesAssignTheSides()
		{
			// DISPLAY1 is named right and DISPLAY2 left; DISPLAY3 keeps its stored side 4,
			// expected back as Center. The centre name matches no screen. The top-level
			// KeepScreenOn is expected under ScreenSettings.
			Store<VRACommonSettings>(@"{
				'ScreenSettings': { 'Screens': [ { 'ScreenName': 'DISPLAY1' }, { 'ScreenName': 'DISPLAY2' }, { 'ScreenName': 'DISPLAY3', 'ScreenSide': 4 } ] },
				'LeftScreenName': 'DISPLAY2', 'RightScreenName': 'DISPLAY1', 'CenterScreenName': 'missing',
				'KeepScreenOn': false }");

			var settings = m_manager.GetSetting<VRACommonSettings>();

			Assert.Equal(new[] { ScreenSide.Right, ScreenSide.Left, ScreenSide.Center }.ToList(), settings.ScreenSettings.Screens.Select(s => s.ScreenSide).ToList());
			Assert.False(settings.ScreenSettings.KeepScreenOn);
			// The same instance comes back, so GetSetting keeps loaded settings.
			Assert.Same(settings, m_manager.GetSetting<VRACommonSettings>());
		}

		[Fact]
		public void AnEmptyShownTestsListFallsBackToBothTests()
		{
			// The empty list is expected as VROA and VRAConditioningTraditional, while
			// RewardLength 9 is kept.
			Store<VROASettings>("{ 'RewardLength': 9, 'ShownTestSettings': { 'TestsToShow': [] } }");

			var settings = m_manager.GetSetting<VROASettings>();

			Assert.Equal(9, settings.RewardLength);
			Assert.Equal(new[] { TestId.VROA, TestId.VRAConditioningTraditional }.ToList(), settings.ShownTestSettings.TestsToShow.ToList());
		}

		[Fact]
		public void StoredShownTestsAreKeptAsTheyAre()
		{
			// A stored list of [1] is expected as VRAConditioningTraditional alone, so only an
			// empty list falls back.
			Store<VROASettings>("{ 'ShownTestSettings': { 'TestsToShow': [ 1 ] } }");

			Assert.Equal(new[] { TestId.VRAConditioningTraditional }.ToList(), m_manager.GetSetting<VROASettings>().ShownTestSettings.TestsToShow.ToList());
		}

		[Fact]
		public void SaveWritesNoLegacyNamesAndLoadsBack()
		{
			var settings = m_manager.GetSetting<VRACommonSettings>();
			settings.LeftScreenName = "DISPLAY1";
			settings.ScreenSettings.Screens.Add(new Modules.VROAModule.Base.ScreenInformation(ScreenSide.Left, "DISPLAY1"));
			settings.ScreenSettings.KeepScreenOn = false;
			settings.IsLocalPresentation = false;

			m_manager.Save();

			var text = File.ReadAllText(m_manager.GetPath(typeof(VRACommonSettings)));
			Assert.Contains(Path.Combine(m_manager.Folder, "tester"), m_manager.GetPath(typeof(VRACommonSettings)));
			// LeftScreenName is set above but must not be written. The last string checks that a
			// false KeepScreenOn is not written at top level, just before ForceSoftwareRendering.
			foreach (var legacy in new[] { "PrimaryScreenName", "LeftScreenName", "CenterScreenName", "RightScreenName", "\"KeepScreenOn\": false,\r\n  \"ForceSoftwareRendering\"" })
				Assert.DoesNotContain(legacy, text);
			// A new manager on the same folder reads the saved file, not the first manager's
			// instance.
			var loaded = new SettingsManager(m_manager.Folder, "tester").GetSetting<VRACommonSettings>();
			Assert.False(loaded.IsLocalPresentation);
			Assert.False(loaded.ScreenSettings.KeepScreenOn);
			Assert.Equal(ScreenSide.Left, loaded.ScreenSettings.Screens.Single().ScreenSide);
		}
	}
}
