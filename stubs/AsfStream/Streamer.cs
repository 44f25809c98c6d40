// Stand-in for AsfStream's Streamer (outside code that can't be had): it keeps its configuration in a
// small XML file and listens for stream clients on its port; no video is encoded.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AsfStream
{
	/// <summary>
	/// ASF stream server of one video capture device.
	/// </summary>
	public class Streamer
	{
		#region Members
		/// <summary>
		/// Port that stream clients connect to.
		/// </summary>
		private int m_Port = 0;
		/// <summary>
		/// Listener for stream clients; null when not streaming.
		/// </summary>
		private TcpListener m_Listener = null;
		#endregion
		#region Constructors
		/// <summary>
		/// Create a streamer and store its configuration at the given path.
		/// </summary>
		/// <param name="a_ConfigPath">Configuration file</param>
		/// <param name="a_VideoDeviceIndex">Video device</param>
		/// <param name="a_Port">Stream port</param>
		public Streamer(string a_ConfigPath, int a_VideoDeviceIndex, int a_Port)
		{
			m_Port = a_Port;
			File.WriteAllText(a_ConfigPath, "<Streamer VideoDevice=\"" + a_VideoDeviceIndex + "\" Port=\"" + a_Port + "\" />");
		}
		#endregion
		#region Methods
		/// <summary>
		/// Start listening for stream clients.
		/// </summary>
		public void Start()
		{
			m_Listener = new TcpListener(IPAddress.Any, m_Port);
			m_Listener.Start();
		}
		/// <summary>
		/// Stop listening for stream clients.
		/// </summary>
		public void Stop()
		{
			m_Listener.Stop();
			m_Listener = null;
		}
		/// <summary>
		/// Get the stream's MMS address on this machine's first IPv4 address.
		/// </summary>
		/// <returns>MMS address</returns>
		public string GetMmsURLIP()
		{
			IPAddress address = IPAddress.Loopback;
			foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (AddressFamily.InterNetwork == a.AddressFamily)
				{
					address = a;
					break;
				}
			}
			return "mms://" + address + ":" + m_Port;
		}
		#endregion
	}
}
