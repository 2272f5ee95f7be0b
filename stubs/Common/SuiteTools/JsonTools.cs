// Stand-in for the suite's JSON and file helpers (Common.SuiteTools.JsonTools, FileHelper).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Common.SuiteTools
{
	public static class JsonTools
	{
		[Flags]
		public enum Flags
		{
			None = 0,
			/// <summary>
			/// Writes to a temporary file first and then replaces the target, so a failed write
			/// never leaves a half-written file.
			/// </summary>
			Secured = 1
		}

		/// <summary>
		/// Fills an existing object from a JSON file; false when the file is missing.
		/// </summary>
		public static bool Load(object target, string path)
		{
			if (!File.Exists(path)) return false;
			JsonConvert.PopulateObject(File.ReadAllText(path), target);
			return true;
		}

		public static void Save(object value, string path, Flags flags = Flags.None)
		{
			var json = JsonConvert.SerializeObject(value, Formatting.Indented);
			if (!flags.HasFlag(Flags.Secured))
			{
				File.WriteAllText(path, json);
				return;
			}
			var temp = path + ".tmp";
			File.WriteAllText(temp, json);
			if (File.Exists(path)) File.Delete(path);
			File.Move(temp, path);
		}
	}

	public static class FileHelper
	{
		/// <summary>
		/// Creates the folder and its parents; with showError a failure is reported to the user,
		/// otherwise it is ignored.
		/// </summary>
		public static void CreateDirectory(string path, bool showError)
		{
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception ex)
			{
				if (showError) SuiteProps.ErrorMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Replaces the characters that a file name can't hold with '_'; with allowPath the folder
		/// separators are kept.
		/// </summary>
		public static string GetSafeFileName(string name, bool allowPath)
		{
			var invalid = Path.GetInvalidFileNameChars().Where(c => !allowPath || (c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar));
			return invalid.Aggregate(name, (current, c) => current.Replace(c, '_'));
		}

		public static long GetFileSize(string path)
		{
			return File.Exists(path) ? new FileInfo(path).Length : 0;
		}
	}
}
