/*
 * xUnit tests of StreamerControl and LocalStreamer. They run against the local streamers built
 * from the machine's two video devices and check streaming by opening loopback TCP connections to
 * port 8081. Parallel runs are turned off for the assembly, so tests that share port 8081, the
 * temp directory and Application.OpenForms never overlap. Most tests build a control through
 * LocalStreamers and drive it through its public commands inside a using block.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Forms;
using Streamer;
using Streamer.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreamerControl.Tests
{
	public class StreamerControlTests
	{
		/// <summary>
		/// Tell whether a stream client can connect to the given local port.
		/// </summary>
		private static bool CanConnect(int a_Port)
		{
			// A refused connection raises SocketException and gives false. A successful connection
			// is closed at once by the using block.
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

		/// <summary>
		/// Server table with the given head unit name.
		/// </summary>
		private static Hashtable Server(string a_Name)
		{
			Hashtable server = new Hashtable();
			server[Properties.HU] = a_Name;
			return server;
		}

		/// <summary>
		/// Add the local streamers with their configuration under the given path and wait until the worker added them.
		/// </summary>
		private static Streamer.StreamerControl LocalStreamers(string a_ConfigPath)
		{
			Streamer.StreamerControl control = new Streamer.StreamerControl();
			control.SetLocalStreamerConfigFilePath(a_ConfigPath);
			control.AddLocalStreamers();
			// Null properties are passed because only the call's completion is needed, not its
			// output.
			control.ExecuteLocalStreamerCommand(0, Commands.GetFiles, null);
			return control;
		}

		[Fact]
		public void AddServerReplacesByHeadUnitAndRemoveServerKeepsLocalStreamers()
		{
			using (Streamer.StreamerControl control = LocalStreamers(Path.GetTempPath()))
			{
				// The two local streamers take indices 0 and 1, RoomA lands at 2 and RoomB at 3.
				// "ROOMA" is expected to replace RoomA in place, so the count stays 4 and index 2
				// holds the replacement object.
				Hashtable replacement = Server("ROOMA");
				control.AddServer(Server("RoomA"));
				control.AddServer(Server("RoomB"));
				control.AddServer(replacement);
				Assert.Equal(4, control.StreamServers.Count);
				Assert.Same(replacement, control.StreamServers[2]);

				// "roomb" is expected to remove RoomB despite the case difference, while removing
				// a local streamer's name is expected to keep it. That leaves 3 entries with
				// device 0 still first.
				control.RemoveServer("roomb");
				control.RemoveServer("Video device stand-in 0");
				Assert.Equal(3, control.StreamServers.Count);
				Assert.Equal("Video device stand-in 0", (control.StreamServers[0] as Hashtable)[Properties.HU]);
			}
		}

		[Fact]
		public void AddLocalStreamersStoresConfigurationPerDeviceOrTakesThemOffTheList()
		{
			// A fresh directory per run keeps files from other runs from satisfying File.Exists.
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(root);
			try
			{
				string path = Path.Combine(root, "cfg");
				using (Streamer.StreamerControl control = LocalStreamers(path))
				{
					for (int i = 0; i < 2; i++)
					{
						Hashtable server = control.StreamServers[i] as Hashtable;
						Assert.Equal(i, server[Properties.StreamerId]);
						Assert.True(File.Exists(path + "\\\\" + server[Properties.HU] + ".xml"));
					}
				}
				// The parent directory does not exist, so writing each configuration file fails,
				// and both devices are expected to be left off the list.
				using (Streamer.StreamerControl control = LocalStreamers(Path.Combine(root, "missing", "cfg")))
				{
					Assert.Empty(control.StreamServers);
				}
				string blocked = Path.Combine(root, "blocked");
				// A directory with device 0's config file name makes writing that file fail. Only
				// device 1 should remain, still answering as streamer 1 with an address ending in
				// :8081.
				Directory.CreateDirectory(blocked + "\\\\Video device stand-in 0.xml");
				using (Streamer.StreamerControl control = LocalStreamers(blocked))
				{
					StreamerProperties properties = new StreamerProperties();
					control.ExecuteLocalStreamerCommand(1, Commands.SetConfiguration, properties);
					Assert.Single(control.StreamServers);
					Assert.EndsWith(":8081", properties[Properties.MMS] as string);
				}
			}
			finally
			{
				// Runs even when an assertion fails and deletes everything under root.
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void LocalStreamerCommandsRunInTheWorker()
		{
			using (Streamer.StreamerControl control = LocalStreamers(Path.GetTempPath()))
			{
				StreamerProperties properties = new StreamerProperties();
				// Start and stop are checked by whether a loopback connection to 8081 succeeds.
				// ToggleStreaming is then expected to start after a stop and stop after a start.
				control.ExecuteLocalStreamerCommand(1, Commands.StartStream, properties);
				Assert.True(CanConnect(8081));
				control.ExecuteLocalStreamerCommand(1, Commands.StopStream, properties);
				Assert.False(CanConnect(8081));
				control.ExecuteLocalStreamerCommand(1, Commands.ToggleStreaming, properties);
				Assert.True(CanConnect(8081));
				control.ExecuteLocalStreamerCommand(1, Commands.ToggleStreaming, properties);
				Assert.False(CanConnect(8081));

				// An undefined command value is expected not to throw through
				// ExecuteLocalStreamerCommand, unlike the direct Command call in
				// UnknownCommandThrows.
				control.ExecuteLocalStreamerCommand(1, (Commands)99, properties);
				control.ExecuteLocalStreamerCommand(1, Commands.SetConfiguration, properties);
				Assert.EndsWith(":8081", properties[Properties.MMS] as string);
				control.ExecuteLocalStreamerCommand(1, Commands.GetStatus, properties);
				Assert.Equal(HttpTexts.Values.Source.Local, (control.StreamStatusList[0] as Hashtable)[Properties.Source]);
				control.ExecuteLocalStreamerCommand(1, Commands.GetFiles, properties);
				Assert.Empty(control.StreamFileList);
			}
		}

		[Fact]
		public void UnknownCommandThrows()
		{
			ArrayList status = null;
			ArrayList files = null;
			using (LocalStreamer streamer = new LocalStreamer(1, "unknown", Path.GetTempPath()))
			{
				// Command is called directly with null ref lists, and a value outside Commands
				// must raise CommandUnknownException.
				Assert.Throws<CommandUnknownException>(() => streamer.Command((Commands)99, null, ref status, ref files));
			}
		}

		/// <summary>
		/// Show the settings form of the given local streamer and wait until it is open.
		/// </summary>
		private static Form ShowSettingsForm(Streamer.StreamerControl a_Control, int a_iStreamerId)
		{
			a_Control.ShowLocalStreamerSettingsForm(a_iStreamerId);
			Form form = null;
			// Polls Application.OpenForms every 100 ms for up to 100 rounds, about 10 seconds. The
			// last open form in the collection decides, so a different form listed last sets form
			// back to null.
			for (int i = 0; (null == form) && (i < 100); i++)
			{
				Thread.Sleep(100);
				foreach (Form open in Application.OpenForms)
				{
					form = open as StreamSettingsForm;
				}
			}
			Assert.NotNull(form);
			return form;
		}

		[Fact]
		public void ShowLocalStreamerSettingsFormShowsTheStreamAddressWithoutBlockingCommands()
		{
			using (Streamer.StreamerControl control = LocalStreamers(Path.GetTempPath()))
			{
				StreamerProperties properties = new StreamerProperties();
				control.ExecuteLocalStreamerCommand(1, Commands.SetConfiguration, properties);
				Form form = ShowSettingsForm(control, 1);
				// Controls[0] is the read-only address box that StreamSettingsForm adds first. Its
				// text must equal the MMS address SetConfiguration put in properties.
				Assert.Equal(properties[Properties.MMS], form.Controls[0].Text);
				// The command runs on a pool thread with a 5 s limit, so a worker blocked by the
				// open form fails the test instead of hanging it. The form is closed through
				// Invoke before asserting.
				Task command = Task.Run(() => control.ExecuteLocalStreamerCommand(1, Commands.GetFiles, null));
				bool done = command.Wait(5000);
				form.Invoke(new MethodInvoker(form.Close));
				Assert.True(done);
			}
		}

		[Fact]
		public void DisposeEndsTheWorkerThreadAndItsStreamsAndForms()
		{
			Streamer.StreamerControl control = LocalStreamers(Path.GetTempPath());
			// Reads the private worker thread by reflection so the test can check that it ends.
			Thread worker = typeof(Streamer.StreamerControl).GetField("m_WorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control) as Thread;
			control.ExecuteLocalStreamerCommand(1, Commands.StartStream, new StreamerProperties());
			Form form = ShowSettingsForm(control, 1);
			Assert.True(worker.IsAlive);
			control.Dispose();
			// After Dispose, the worker must end within 5 s, port 8081 must refuse connections and
			// the settings form must be hidden.
			Assert.True(worker.Join(5000));
			Assert.False(CanConnect(8081));
			Assert.False(form.Visible);
		}
	}
}
