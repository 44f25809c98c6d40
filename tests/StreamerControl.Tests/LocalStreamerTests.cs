using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using Streamer;
using Streamer.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreamerControl.Tests
{
	public class LocalStreamerTests
	{
		/// <summary>
		/// Tell whether a stream client can connect to the given local port.
		/// </summary>
		internal static bool CanConnect(int a_Port)
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", a_Port))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		[Fact]
		public void ToggleStreamingStartsAndStopsTheStreamAndUnknownCommandsThrow()
		{
			ArrayList status = null;
			ArrayList files = null;
			using (LocalStreamer streamer = new LocalStreamer(1, "toggle", Path.GetTempPath()))
			{
				streamer.Command(Commands.ToggleStreaming, null, ref status, ref files);
				Assert.True(CanConnect(8081));
				streamer.Command(Commands.ToggleStreaming, null, ref status, ref files);
				Assert.False(CanConnect(8081));
				Assert.Throws<CommandUnknownException>(() => streamer.Command((Commands)99, null, ref status, ref files));
			}
		}
	}
}
