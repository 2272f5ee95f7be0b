using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Modules.VROAModule.Base.Remote
{
	/// <summary>
	/// Lets a presentation display on the network find this computer. It sends nothing unasked: it
	/// listens for UDP datagrams on the port and answers one that holds its tag, to the sender
	/// alone, with "tag port", the port of the control server.
	/// </summary>
	public class IPBroadcaster
	{
		#region Private Fields

		private readonly string m_tag;
		private UdpClient m_udpClient;

		#endregion Private Fields

		#region Constructor

		public IPBroadcaster(string tag)
		{
			m_tag = tag;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Answers on the port, which is also the control server's port.
		/// </summary>
		public void StartServer(int port)
		{
			var udpClient = new UdpClient(port);
			m_udpClient = udpClient;
			new Thread(() => Answer(udpClient, port)) { IsBackground = true, Name = "VRA discovery" }.Start();
		}

		public void Stop()
		{
			m_udpClient?.Close();
			m_udpClient = null;
		}

		#endregion Public Methods

		#region Private Methods

		private void Answer(UdpClient udpClient, int port)
		{
			var answer = Encoding.UTF8.GetBytes($"{m_tag} {port}");
			try
			{
				while (true)
				{
					var sender = new IPEndPoint(IPAddress.Any, 0);
					var datagram = udpClient.Receive(ref sender);
					if (Encoding.UTF8.GetString(datagram).Trim() == m_tag)
						udpClient.Send(answer, answer.Length, sender);
				}
			}
			catch (SocketException)
			{
				// Stop closed the socket.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		#endregion Private Methods
	}
}
