using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Interfaces.Enums;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using PresentationDisplay;
using Xunit;

namespace VROAModule.Tests
{
	public class RemoteServerTests : RewardsFolderTest, IDisposable
	{
		private readonly VRARemoteServer m_server = new VRARemoteServer(new VRAPlaylistManager());
		private readonly int m_port = FreePort();
		private readonly List<IDisposable> m_displays = new List<IDisposable>();

		public RemoteServerTests()
		{
			m_server.StartServer(m_port);
		}

		public void Dispose()
		{
			m_displays.ForEach(d => d.Dispose());
			m_server.StopServer();
		}

		private static int FreePort()
		{
			// Binding to port 0 lets the system pick an unused port; the listener is stopped so
			// that the server can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private RemoteDisplay Display(ScreenSide screens)
		{
			var display = new RemoteDisplay(screens, "127.0.0.1", m_port);
			m_displays.Add(display);
			return display;
		}

		private static void WaitUntil(Func<bool> condition)
		{
			// Polls up to 200 times at 25 ms, about five seconds, then asserts once more so that a
			// timeout fails the test.
			for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
			Assert.True(condition());
		}

		[Fact]
		public void ClientCountFollowsTheDisplays()
		{
			var counts = new List<int>();
			m_server.PropertyChanged += (sender, args) =>
			{
				// Expecting exactly [1, 0] means that a connect and a disconnect each raise one
				// ClientCount change; the lock covers the handler and the final assertion.
				if (args.PropertyName == nameof(VRARemoteServer.ClientCount)) lock (counts) counts.Add(m_server.ClientCount);
			};

			var display = Display(ScreenSide.Left);
			WaitUntil(() => m_server.ClientCount == 1);
			display.Dispose();
			WaitUntil(() => m_server.ClientCount == 0);

			lock (counts) Assert.Equal(new[] { 1, 0 }, counts);
		}

		[Fact]
		public void StartVRAReturnsTheDisplaysScreensAndStopReachesThem()
		{
			// With no display connected, StartVRA returns None.
			Assert.Equal(ScreenSide.None, m_server.StartVRA());

			var left = Display(ScreenSide.Left);
			var center = Display(ScreenSide.Center);
			WaitUntil(() => m_server.ClientCount == 2);

			// Left and Center combine to the returned screens. IsStarted is checked without
			// waiting, so StartVRA has returned only after both displays got START.
			Assert.Equal(ScreenSide.Left | ScreenSide.Center, m_server.StartVRA());
			Assert.True(left.IsStarted && center.IsStarted);
			m_server.StopVRA();
			WaitUntil(() => !left.IsStarted && !center.IsStarted);
		}

		[Fact]
		public void ShowRewardReachesTheDisplay()
		{
			var display = Display(ScreenSide.Both);
			WaitUntil(() => m_server.ClientCount == 1);

			// The display has Both screens but keeps the side it is told, Right. The file name's
			// space survives because the display splits a line into at most four words.
			m_server.ShowReward(ScreenSide.Right, "big bear.mp4", 7);

			Assert.True(display.Rewards.TryTake(out var reward, 5000));
			Assert.Equal(ScreenSide.Right, reward.ScreenSide);
			Assert.Equal(7, reward.Seconds);
			Assert.Equal("big bear.mp4", reward.FileName);
		}

		[Fact]
		public void TheDisplayFetchesVideosFromTheRewardsFolder()
		{
			var video = Video("bear.mp4");
			var display = Display(ScreenSide.Left);

			Assert.Equal(File.ReadAllBytes(video), display.Fetch("bear.mp4"));
			// Both refusals return null; the last fetch shows the connection still answers after
			// them.
			Assert.Null(display.Fetch("unknown.mp4"));
			Assert.Null(display.Fetch("bad\0name.mp4"));
			Assert.Equal(File.ReadAllBytes(video), display.Fetch("bear.mp4"));
		}

		[Fact]
		public void TheBroadcasterAnswersItsTagAlone()
		{
			var port = FreePort();
			var broadcaster = new IPBroadcaster("$VRA");
			broadcaster.StartServer(port);
			try
			{
				using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				{
					udp.Client.ReceiveTimeout = 1000;
					var server = new IPEndPoint(IPAddress.Loopback, port);
					var other = Encoding.UTF8.GetBytes("$OTHER");
					// The other tag goes first, so one reply followed by a receive timeout shows
					// that only the tag was answered.
					udp.Send(other, other.Length, server);
					var tag = Encoding.UTF8.GetBytes("$VRA");
					udp.Send(tag, tag.Length, server);

					var from = new IPEndPoint(IPAddress.Any, 0);
					Assert.Equal("$VRA " + port, Encoding.UTF8.GetString(udp.Receive(ref from)));
					Assert.Throws<SocketException>(() => udp.Receive(ref from));
				}
			}
			finally
			{
				broadcaster.Stop();
			}
		}
	}
}
