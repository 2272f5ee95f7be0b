// Stand-in for the suite's settings strings (Common.Localization.Properties.SettingsResources).
namespace Common.Localization.Properties
{
	public static class SettingsResources
	{
		public static string FreeFieldBinauralScoring => Resources.FreeFieldBinauralScoring;
	}
}
