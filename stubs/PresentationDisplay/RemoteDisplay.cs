// Stand-in for the presentation display, another program that shows the reward videos on a
// computer of its own. It connects to the module's control server, answers a start with the
// screens it is given, keeps the rewards it is told to show, and fetches videos through the server.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Interfaces.Enums;

namespace PresentationDisplay
{
	/// <summary>
	/// A reward that the display was told to show.
	/// </summary>
	public class Reward
	{
		public ScreenSide ScreenSide { get; set; }

		public int Seconds { get; set; }

		public string FileName { get; set; }
	}

	public class RemoteDisplay : IDisposable
	{
		private static readonly Encoding Utf8 = new UTF8Encoding(false);

		private readonly TcpClient m_client;
		private readonly StreamWriter m_writer;
		private readonly BlockingCollection<string> m_fileAnswers = new BlockingCollection<string>();

		public RemoteDisplay(ScreenSide screens, string host, int port)
		{
			Screens = screens;
			m_client = new TcpClient(host, port);
			m_writer = new StreamWriter(m_client.GetStream(), Utf8) { NewLine = "\n", AutoFlush = true };
			var reader = new StreamReader(m_client.GetStream(), Utf8);
			new Thread(() => Listen(reader)) { IsBackground = true, Name = "Presentation display" }.Start();
		}

		/// <summary>
		/// The screens that this display has.
		/// </summary>
		public ScreenSide Screens { get; }

		public bool IsStarted { get; private set; }

		/// <summary>
		/// The rewards told to show, in the order they came.
		/// </summary>
		public BlockingCollection<Reward> Rewards { get; } = new BlockingCollection<Reward>();

		/// <summary>
		/// Asks the server for a video; null when the server says it is missing or does not answer.
		/// </summary>
		public byte[] Fetch(string fileName, int millisecondsTimeout = 5000)
		{
			m_writer.WriteLine("GET " + fileName);
			if (!m_fileAnswers.TryTake(out var answer, millisecondsTimeout)) return null;
			var words = answer.Split(new[] { ' ' }, 3);
			return words[0] == "FILE" ? Convert.FromBase64String(words[1]) : null;
		}

		public void Dispose()
		{
			m_client.Close();
		}

		private void Listen(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var words = line.Split(new[] { ' ' }, 4);
					switch (words[0])
					{
						case "START":
							IsStarted = true;
							m_writer.WriteLine("STARTED " + (int)Screens);
							break;
						case "STOP":
							IsStarted = false;
							break;
						case "REWARD":
							Rewards.Add(new Reward { ScreenSide = (ScreenSide)int.Parse(words[1]), Seconds = int.Parse(words[2]), FileName = words[3] });
							break;
						case "FILE":
						case "MISSING":
							m_fileAnswers.Add(line);
							break;
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
