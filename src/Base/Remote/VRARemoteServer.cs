using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base.Remote
{
	/// <summary>
	/// The control server that presentation displays on other computers connect to, so that they
	/// show the reward videos when presentation is not local.
	/// </summary>
	/// <remarks>
	/// The protocol is UTF-8 text over TCP, one command a line, its words separated by single
	/// spaces, a file name always last.
	///
	///   server to display   START                           start showing; answer STARTED
	///                       STOP                            stop showing
	///                       REWARD screens seconds file     play the video on those screens for
	///                                                       that long; the display times it
	///                       FILE base64 file                the video asked for, its bytes in Base64
	///                       MISSING file                    the rewards folder has no such video
	///   display to server   STARTED screens                 the screens that the display started
	///                       GET file                        send this video
	///
	/// screens is the ScreenSide mask as a number (Left 1, Right 2, Center 4); file is a file name
	/// in the rewards folder.
	/// </remarks>
	public class VRARemoteServer : PropertyChangeHelper
	{
		#region Private Fields

		/// <summary>
		/// How long StartVRA waits for the displays to answer.
		/// </summary>
		private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(2);

		private static readonly Encoding Utf8 = new UTF8Encoding(false);

		private readonly List<Connection> m_connections = new List<Connection>();
		private readonly object m_clientCountLock = new object();
		private TcpListener m_listener;
		private int m_clientCount;

		/// <summary>
		/// The answers to the last START: the screens started so far and how many displays answered.
		/// </summary>
		private ScreenSide m_startedScreens;
		private int m_startAnswers;

		#endregion Private Fields

		#region Constructor

		/// <param name="playlistManager">The manager of the rewards that the displays ask for.</param>
		public VRARemoteServer(VRAPlaylistManager playlistManager)
		{
		}

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// The number of displays connected.
		/// </summary>
		public int ClientCount
		{
			get => m_clientCount;
			private set => SetProperty(value, ref m_clientCount);
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Listens for displays on the port, on every network of this computer.
		/// </summary>
		public void StartServer(int port)
		{
			var listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			m_listener = listener;
			new Thread(() => AcceptDisplays(listener)) { IsBackground = true, Name = "VRA remote server" }.Start();
		}

		/// <summary>
		/// Stops listening and closes every display's connection.
		/// </summary>
		public void StopServer()
		{
			m_listener?.Stop();
			m_listener = null;
			lock (m_connections)
			{
				foreach (var connection in m_connections)
					connection.Client.Close();
			}
		}

		/// <summary>
		/// Asks the displays to start and returns the screens they started; None when no display
		/// answers in time.
		/// </summary>
		public ScreenSide StartVRA()
		{
			lock (m_connections)
			{
				m_startedScreens = ScreenSide.None;
				m_startAnswers = 0;
				var expected = m_connections.Count;
				Send("START");

				var deadline = DateTime.UtcNow + StartTimeout;
				while (m_startAnswers < expected && DateTime.UtcNow < deadline)
					Monitor.Wait(m_connections, deadline - DateTime.UtcNow);
				return m_startedScreens;
			}
		}

		public void StopVRA()
		{
			Send("STOP");
		}

		/// <summary>
		/// Tells the displays to play the video on those screens for that many seconds.
		/// </summary>
		public void ShowReward(ScreenSide screenSide, string fileName, int seconds)
		{
			Send($"REWARD {(int)screenSide} {seconds} {fileName}");
		}

		#endregion Public Methods

		#region Private Methods

		private void Send(string line)
		{
			lock (m_connections)
			{
				foreach (var connection in m_connections)
					connection.Send(line);
			}
		}

		private void AcceptDisplays(TcpListener listener)
		{
			try
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true, Name = "VRA remote display" }.Start();
				}
			}
			catch (SocketException)
			{
				// The listener was stopped.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve(TcpClient client)
		{
			var connection = new Connection(client);
			lock (m_connections) m_connections.Add(connection);
			UpdateClientCount();
			try
			{
				var reader = new StreamReader(client.GetStream(), Utf8);
				string line;
				while ((line = reader.ReadLine()) != null)
					Handle(connection, line);
			}
			catch (IOException)
			{
				// The display or StopServer closed the connection.
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				lock (m_connections) m_connections.Remove(connection);
				client.Close();
				UpdateClientCount();
			}
		}

		private void Handle(Connection connection, string line)
		{
			var space = line.IndexOf(' ');
			var command = space < 0 ? line : line.Substring(0, space);
			var argument = space < 0 ? "" : line.Substring(space + 1);
			switch (command)
			{
				case "STARTED":
					lock (m_connections)
					{
						if (int.TryParse(argument, out var screens)) m_startedScreens |= (ScreenSide)screens;
						m_startAnswers++;
						Monitor.PulseAll(m_connections);
					}
					break;

				case "GET":
					connection.Send(ReadReward(argument) is byte[] content ? $"FILE {Convert.ToBase64String(content)} {argument}" : $"MISSING {argument}");
					break;
			}
		}

		/// <summary>
		/// The content of a video in the rewards folder, or null when there is no such file.
		/// </summary>
		private static byte[] ReadReward(string fileName)
		{
			try
			{
				using (var stream = VRAPlaylistManager.OpenFile(fileName))
				{
					if (stream == null) return null;
					var content = new MemoryStream();
					stream.CopyTo(content);
					return content.ToArray();
				}
			}
			catch (Exception)
			{
				// A name that is no valid path names no video either.
				return null;
			}
		}

		/// <summary>
		/// Raises the change once the count is read, one change at a time, so that the last
		/// change raised always holds the current count.
		/// </summary>
		private void UpdateClientCount()
		{
			lock (m_clientCountLock)
			{
				int count;
				lock (m_connections) count = m_connections.Count;
				ClientCount = count;
			}
		}

		#endregion Private Methods

		#region Connection

		/// <summary>
		/// One display's connection, written to by one thread at a time.
		/// </summary>
		private class Connection
		{
			private readonly StreamWriter m_writer;

			public Connection(TcpClient client)
			{
				Client = client;
				m_writer = new StreamWriter(client.GetStream(), Utf8) { NewLine = "\n", AutoFlush = true };
			}

			public TcpClient Client { get; }

			public void Send(string line)
			{
				lock (m_writer)
				{
					try
					{
						m_writer.WriteLine(line);
					}
					catch (IOException)
					{
						// The display left; its reading thread removes the connection.
					}
					catch (ObjectDisposedException)
					{
					}
				}
			}
		}

		#endregion Connection
	}
}
