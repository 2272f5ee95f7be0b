using System;
using System.Collections.Generic;
using System.IO;
using Common.SuiteTools;
using Microsoft.Win32;
using Modules.VROAModule.Base;
using Xunit;

// The rewards folder and the message handler are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VROAModule.Tests
{
	/// <summary>
	/// Base of the tests that use the rewards folder: it is emptied before each test, and the
	/// messages shown to the user are kept in Messages.
	/// </summary>
	public abstract class RewardsFolderTest
	{
		static RewardsFolderTest()
		{
			// The module takes the rewards folder from the registry first. Mono keeps its registry in
			// files, here in the tests' own folder; the default "VROA\Rewards" would keep its
			// backslash in a folder name on Linux.
			var root = Path.Combine(Path.GetTempPath(), "vra-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
			SuiteProps.Configuration.CompanyName = "VRA tests";
			using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VRA tests"))
				key.SetValue("VROAMediaPath", Path.Combine(root, "rewards"));
		}

		protected RewardsFolderTest()
		{
			Folder = VRAPlaylistManager.RewardsFolderPath;
			foreach (var file in Directory.GetFiles(Folder)) File.Delete(file);
			SuiteProps.MessageHandler = (text, caption, kind) =>
			{
				Messages.Add(text);
				return Answer;
			};
		}

		protected string Folder { get; }

		protected List<string> Messages { get; } = new List<string>();

		/// <summary>
		/// The answer given to questions.
		/// </summary>
		protected bool Answer { get; set; } = true;

		/// <summary>
		/// Writes a video file into the rewards folder (or the given folder), with its display name
		/// file when a title is given.
		/// </summary>
		protected string Video(string fileName, string title = null, string folder = null)
		{
			var path = Path.Combine(folder ?? Folder, fileName);
			File.WriteAllBytes(path, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
			if (title != null) File.WriteAllText(path + ".txt", title);
			return path;
		}
	}
}
