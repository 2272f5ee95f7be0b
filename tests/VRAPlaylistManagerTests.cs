/*
 * Tests for VRAPlaylistManager, each run against the folder supplied by RewardsFolderTest. A test
 * seeds that folder with videos, sidecar title files or raw playlist JSON, builds a manager, and
 * checks its playlists, its selection, the files on disk and the messages it reports. The static
 * reward helpers are tested against the same folder or against a separate temporary one. Messages
 * collects what the code under test reports, so tests that expect silence assert it stays empty.
 */
using System;
using System.IO;
using System.Linq;
using Common.Data.VROA;
using Common.Localization.Properties;
using Modules.VROAModule.Base;
using Xunit;

namespace VROAModule.Tests
{
	public class VRAPlaylistManagerTests : RewardsFolderTest
	{
		/// <summary>
		/// Writes playlist JSON straight into Folder with no serializer. The single-quoted JSON the
		/// tests pass must still load, as the first test asserts.
		/// </summary>
		private void Playlist(string fileName, string json) => File.WriteAllText(Path.Combine(Folder, fileName), json);

		[Fact]
		public void LoadReadsPlaylistFilesDropsMissingVideosAndSelectsTheFirst()
		{
			var a = Video("a.mp4");
			Video("b.mp4");
			// The second entry names a file that was never created, so the loaded playlist should
			// keep only "A".
			Playlist("kids.vrapl", "{'PlaylistName':'Kids','RewardVideos':[{'RewardVideoName':'A','RewardVideoPath':'a.mp4'},{'RewardVideoName':'Gone','RewardVideoPath':'gone.mp4'}]}");
			// The unparsable file yields no playlist and, as asserted below, no message either.
			Playlist("broken.vrapl", "{ not json");

			// Built with true, the manager has already read the folder by the next line. Tests
			// that build it with no argument only save, rename or validate.
			var manager = new VRAPlaylistManager(true);

			var playlist = Assert.Single(manager.Playlists);
			Assert.Equal("Kids", playlist.PlaylistName);
			Assert.Equal("kids.vrapl", playlist.FileName);
			// A freshly loaded playlist starts clean, and removing a reward afterwards must mark
			// it dirty.
			Assert.False(playlist.IsDirty);
			Assert.Equal(new[] { "A" }, playlist.RewardVideos.Select(r => r.RewardVideoName));
			Assert.Same(playlist, manager.SelectedPlaylist);
			// With no explicit Select call, SelectedPath is the first reward of the selected
			// playlist.
			Assert.Equal(new Uri(a), manager.SelectedPath);
			Assert.Empty(Messages);

			playlist.RewardVideos.RemoveAt(0);
			Assert.True(playlist.IsDirty);
		}

		[Fact]
		public void WithoutPlaylistFilesADefaultPlaylistIsMadeFromTheFolder()
		{
			Video("a.mp4", "Apple");
			Video("b.mp4");

			// No .vrapl file exists, so the manager builds a "Default" playlist from the videos in
			// Folder.
			var manager = new VRAPlaylistManager(true);

			var playlist = Assert.Single(manager.Playlists);
			Assert.Equal("Default", playlist.PlaylistName);
			// The names are sorted before comparing because the test does not rely on folder
			// order. "Apple" comes from the title given to Video and "b" from a file with no
			// title.
			Assert.Equal(new[] { "Apple", "b" }, playlist.RewardVideos.Select(r => r.RewardVideoName).OrderBy(n => n));
		}

		[Fact]
		public void AnEmptyFolderWarnsAndAReloadFindsNewVideos()
		{
			var manager = new VRAPlaylistManager(true);

			Assert.Empty(manager.Playlists);
			Assert.Null(manager.SelectedPlaylist);
			// An empty folder reports exactly one message and leaves the list empty and the
			// selection null.
			Assert.Equal(new[] { VRAResources.VRACannotLoadVideos }, Messages);

			Video("a.mp4");
			// Reload rescans the folder, so the newly added video produces a Default playlist that
			// becomes selected.
			manager.Reload();
			Assert.Equal("Default", manager.SelectedPlaylist.PlaylistName);
		}

		[Fact]
		public void SavedPlaylistsKeepBareNamesAndLoadAgain()
		{
			// The Guid suffix keeps this folder unique, so videos outside Folder never clash
			// between runs.
			var outside = Path.Combine(Path.GetTempPath(), "vra-outside-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(outside);
			var manager = new VRAPlaylistManager();
			var playlist = new VRAPlaylist { PlaylistName = "My list" };
			playlist.RewardVideos.Add(new RewardVideoDTO { RewardVideoName = "A", RewardVideoPathUri = new Uri(Video("a.mp4")) });
			playlist.RewardVideos.Add(new RewardVideoDTO { RewardVideoName = "Far", RewardVideoPathUri = new Uri(Video("far.mp4", folder: outside)) });

			manager.SavePlaylist(playlist);

			var text = File.ReadAllText(Path.Combine(Folder, "My list.vrapl"));
			// A video inside Folder is written by its bare file name, and its full path must not
			// appear anywhere in the file.
			Assert.Contains("\"RewardVideoPath\": \"a.mp4\"", text);
			Assert.DoesNotContain(Path.Combine(Folder, "a.mp4"), text);
			var loaded = new VRAPlaylistManager(true).Playlists.Single();
			Assert.Equal("My list", loaded.PlaylistName);
			// Reloading resolves the bare name against Folder, while the video outside Folder
			// comes back at its own location.
			Assert.Equal(new[] { Path.Combine(Folder, "a.mp4"), Path.Combine(outside, "far.mp4") }, loaded.RewardVideos.Select(r => r.RewardVideoPathUri.LocalPath));
		}

		[Fact]
		public void RenameMovesTheStoredFileAndRenamesAnUnsavedPlaylist()
		{
			new VRAPlaylistManager().SavePlaylist(new VRAPlaylist { PlaylistName = "Old" });
			var manager = new VRAPlaylistManager(true);
			var stored = manager.SelectedPlaylist;
			var added = new VRAPlaylist { PlaylistName = "Added" };

			// Renaming a playlist that already has a file moves Old.vrapl to New.vrapl at once and
			// marks it dirty.
			manager.RenamePlaylist(stored, "New");
			// An unsaved playlist only changes its name, and its first save uses that new name.
			manager.RenamePlaylist(added, "Renamed");

			Assert.Equal("New", stored.PlaylistName);
			Assert.True(stored.IsDirty);
			Assert.Equal("New.vrapl", stored.FileName);
			Assert.False(File.Exists(Path.Combine(Folder, "Old.vrapl")));
			Assert.True(File.Exists(Path.Combine(Folder, "New.vrapl")));
			Assert.Equal("Renamed", added.PlaylistName);
			manager.SavePlaylist(added);
			Assert.True(File.Exists(Path.Combine(Folder, "Renamed.vrapl")));
		}

		[Fact]
		public void DeleteRemovesFileAndEntryAndMovesTheSelection()
		{
			Video("a.mp4");
			Playlist("one.vrapl", "{'PlaylistName':'One','RewardVideos':[{'RewardVideoPath':'a.mp4'}]}");
			Playlist("two.vrapl", "{'PlaylistName':'Two','RewardVideos':[{'RewardVideoPath':'a.mp4'}]}");
			var manager = new VRAPlaylistManager(true);
			var first = manager.SelectedPlaylist;
			var second = manager.Playlists.Single(p => p != first);

			// Deleting the selected playlist removes its file and its entry, and the selection
			// moves to the one left.
			manager.DeletePlaylist(first);

			Assert.False(File.Exists(Path.Combine(Folder, first.FileName)));
			Assert.Equal(new[] { second }, manager.Playlists);
			Assert.Same(second, manager.SelectedPlaylist);
			File.Delete(Path.Combine(Folder, second.FileName));
			// The file is already gone, so the delete throws and the entry stays in the list. The
			// entry is therefore not removed before the file delete succeeds.
			Assert.Throws<FileNotFoundException>(() => manager.DeletePlaylist(second));
			Assert.Contains(second, manager.Playlists);

			var added = new VRAPlaylist { PlaylistName = "Three" };
			manager.SavePlaylist(added);
			// A playlist saved by this manager can be deleted again by it, and its file goes.
			manager.DeletePlaylist(added);
			Assert.False(File.Exists(Path.Combine(Folder, "Three.vrapl")));
		}

		[Fact]
		public void RewardsAreAddedChangedAndDeletedWithTheirNames()
		{
			var outside = Path.Combine(Path.GetTempPath(), "vra-outside-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(outside);
			var reward = new RewardVideoDTO { RewardVideoName = "Bear", RewardVideoPathUri = new Uri(Video("bear.mp4", folder: outside)) };

			// AddReward copies a video from outside into Folder and writes the name to a ".txt"
			// file beside the copy. It then rewrites the DTO to the bare file name and the copy's
			// URI.
			Assert.True(VRAPlaylistManager.AddReward(reward));
			var target = Path.Combine(Folder, "bear.mp4");
			Assert.True(File.Exists(target));
			Assert.Equal("Bear", File.ReadAllText(target + ".txt"));
			Assert.Equal("bear.mp4", reward.RewardVideoPath);
			Assert.Equal(new Uri(target), reward.RewardVideoPathUri);

			reward.RewardVideoName = "Brown bear";
			// ChangeReward rewrites the title file, and LoadRewardTitles with no arguments reads
			// it back from Folder.
			Assert.True(VRAPlaylistManager.ChangeReward(reward));
			Assert.Equal("Brown bear", VRAPlaylistManager.LoadRewardTitles().Single().RewardVideoName);

			Assert.True(VRAPlaylistManager.DeleteReward(reward));
			// Both the video and its title file are gone, so a second delete has nothing to remove
			// and returns false.
			Assert.Empty(Directory.GetFiles(Folder));
			Assert.False(VRAPlaylistManager.DeleteReward(reward));

			// The source video does not exist, so the add fails and exactly one message is
			// reported.
			Assert.False(VRAPlaylistManager.AddReward(new RewardVideoDTO { RewardVideoName = "None", RewardVideoPathUri = new Uri(Path.Combine(outside, "none.mp4")) }));
			Assert.Single(Messages);
		}

		[Fact]
		public void RewardTitlesAreSavedToAndLoadedFromTheGivenFolder()
		{
			var other = Path.Combine(Path.GetTempPath(), "vra-other-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(other);
			var video = Video("clip.mp4", folder: other);

			// Titles are written next to each video in the given folder rather than in Folder.
			VRAPlaylistManager.SaveRewardTitles(new[] { new RewardVideoDTO { RewardVideoName = "Clip", RewardVideoPathUri = new Uri(video) } }, other);

			Assert.Equal("Clip", File.ReadAllText(video + ".txt"));
			var loaded = Assert.Single(VRAPlaylistManager.LoadRewardTitles(other, true));
			Assert.Equal(new Uri(video), loaded.RewardVideoPathUri);
			// With true as its second argument, LoadRewardTitles also fills FileSize.
			Assert.Equal(8, loaded.FileSize);

			File.Delete(video + ".txt");
			// Once the ".txt" file is removed, the name is read from RewardTitles.json in that
			// folder.
			File.WriteAllText(Path.Combine(other, "RewardTitles.json"), "[{'RewardVideoName':'Old clip','RewardVideoPath':'clip.mp4'}]");
			Assert.Equal("Old clip", VRAPlaylistManager.LoadRewardTitles(other).Single().RewardVideoName);
		}

		[Fact]
		public void SelectOutOfRangeReportsAndKeepsTheSelection()
		{
			Video("a.mp4");
			var b = Video("b.mp4");
			var manager = new VRAPlaylistManager(true);
			var second = manager.SelectedPlaylist.RewardVideos[1].RewardVideoPathUri;

			// The playlist has two videos, so 1 is valid, while 2 and -1 fall outside 0..1.
			manager.Select(1);
			manager.Select(2);
			manager.Select(-1);

			Assert.Equal(second, manager.SelectedPath);
			// Each of the two bad indexes reports one InvalidReward message and leaves the
			// selection at index 1.
			Assert.Equal(2, Messages.Count);
			Assert.All(Messages, m => Assert.StartsWith(VRAResources.InvalidReward, m));
			// A bare file name selects the matching video in Folder.
			manager.Select("b.mp4");
			Assert.Equal(new Uri(b), manager.SelectedPath);
		}

		[Fact]
		public void ReloadKeepsThePlaylistAndTheVideo()
		{
			Video("a.mp4");
			var b = Video("b.mp4");
			Playlist("one.vrapl", "{'PlaylistName':'One','RewardVideos':[{'RewardVideoPath':'a.mp4'}]}");
			Playlist("two.vrapl", "{'PlaylistName':'Two','RewardVideos':[{'RewardVideoPath':'a.mp4'},{'RewardVideoPath':'b.mp4'}]}");
			var manager = new VRAPlaylistManager(true);
			manager.SelectedPlaylist = manager.Playlists.Single(p => p.PlaylistName == "Two");
			manager.Select(1);

			// Reload restores the previously selected playlist and video rather than falling back
			// to the first ones.
			manager.Reload();

			Assert.Equal("Two", manager.SelectedPlaylist.PlaylistName);
			Assert.Equal(new Uri(b), manager.SelectedPath);
		}

		[Fact]
		public void ValidateRewardRefusesADuplicateAndAnEmptyPath()
		{
			var manager = new VRAPlaylistManager();
			var library = new[]
			{
				new RewardVideoDTO { RewardVideoName = "Bear", RewardVideoPathUri = new Uri(Path.Combine(Folder, "bear.mp4")) }
			};

			// Names are compared without regard to case, so "bear" clashes with "Bear" even though
			// the paths differ.
			Assert.False(manager.ValidateReward(new RewardVideoDTO { RewardVideoName = "bear", RewardVideoPathUri = new Uri(Path.Combine(Folder, "other.mp4")) }, library));
			// The file name alone is compared, without regard to case, so BEAR.mp4 in another
			// directory still clashes.
			Assert.False(manager.ValidateReward(new RewardVideoDTO { RewardVideoName = "Other", RewardVideoPathUri = new Uri("/elsewhere/BEAR.mp4") }, library));
			Assert.False(manager.ValidateReward(new RewardVideoDTO { RewardVideoName = "Empty" }, library));
			// A reward that is already in the library does not clash with itself.
			Assert.True(manager.ValidateReward(library[0], library));
			Assert.True(manager.ValidateReward(new RewardVideoDTO { RewardVideoName = "Cat", RewardVideoPathUri = new Uri(Path.Combine(Folder, "cat.mp4")) }, library));

			// Three failures report three messages, in call order.
			Assert.Equal(new[] { VRAResources.VRADuplicateVideoNameError, VRAResources.VRADuplicateVideoNameError, VRAResources.VRAVideoNamePathEmptyError }, Messages);
		}
	}
}
