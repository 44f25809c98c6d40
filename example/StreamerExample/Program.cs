/*
 * Registers each head unit named on the command line as a stream server, adds the local streamers,
 * then configures, starts and queries local streamer 0, printing its MMS address, every status
 * table and the server list. Next it opens streamer 0's settings form and waits for Enter. It then
 * stops the stream and disposes the control.
 */
using System;
using System.Collections;
using System.IO;
using Streamer;

namespace StreamerExample
{
	/// <summary>
	/// Streams local streamer 0 and lists the stream servers.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Start.
		/// </summary>
		/// <param name="a_Args">Head unit names</param>
		static void Main(string[] a_Args)
		{
			StreamerControl control = new StreamerControl();
			// Puts the local streamers' configuration files under the temp directory. This is set
			// before AddLocalStreamers is called.
			control.SetLocalStreamerConfigFilePath(Path.GetTempPath());
			foreach (string name in a_Args)
			{
				Hashtable server = new Hashtable();
				server[Properties.HU] = name;
				control.AddServer(server);
			}
			control.AddLocalStreamers();

			StreamerProperties properties = new StreamerProperties();
			// One properties table is passed to all three commands. After GetStatus, it is read
			// for the MMS address.
			control.ExecuteLocalStreamerCommand(0, Commands.SetConfiguration, properties);
			control.ExecuteLocalStreamerCommand(0, Commands.StartStream, properties);
			control.ExecuteLocalStreamerCommand(0, Commands.GetStatus, properties);
			Console.WriteLine("Streaming on " + properties[Properties.MMS]);
			foreach (Hashtable status in control.StreamStatusList)
			{
				foreach (DictionaryEntry entry in status)
				{
					Console.WriteLine("  " + entry.Key + ": " + entry.Value);
				}
			}
			Console.WriteLine("Stream servers:");
			foreach (Hashtable server in control.StreamServers)
			{
				Console.WriteLine("  " + server[Properties.HU] + " " + server[Properties.StreamerId]);
			}

			control.ShowLocalStreamerSettingsForm(0);
			Console.WriteLine("Close the settings form, then press Enter.");
			Console.ReadLine();
			control.ExecuteLocalStreamerCommand(0, Commands.StopStream, properties);
			control.Dispose();
		}
	}
}
