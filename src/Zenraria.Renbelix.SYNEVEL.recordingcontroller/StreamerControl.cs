using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using Streamer.Exceptions;
using AsfStream;

namespace Streamer
{
	#region LocalStreamer
	/// <summary>
	/// Stream from a local document structure.
	/// </summary>
	internal class LocalStreamer : IDisposable
	{
		#region Members
		/// <summary>
		/// Video Device recording input.
		/// </summary>
		private int m_VideoDeviceIndex = 0;	
		/// <summary>
		/// Streamer's form.
		/// </summary>
		private StreamSettingsForm m_Form = null;
		/// <summary>
		/// Stream module.
		/// </summary>
		private StreamerContainer m_Streamer = null;
		/// <summary>
		/// Indicates whether the specified streamer is currently streaming.
		/// </summary>
		private bool m_bStreaming = false;
		#endregion
		#region Constructors
		/// <summary>
		/// Create a new streamer setup using the Local configuration option and input from the specified video recording id.
		/// </summary>
		/// <param name="a_VideoDeviceIndex">Video Device</param>
		/// <param name="a_StreamerName">Streamer name</param>
		/// <param name="a_ConfigPath">Configuration path; null to use the temporary path</param>
		public LocalStreamer(int a_VideoDeviceIndex, string a_StreamerName, string a_ConfigPath)
		{
			string sPath = null;
			if (null == a_ConfigPath)
			{
				// The configuration file is named after the streamer, for example "Cam1" gives
				// "Cam1.xml".
				sPath = System.IO.Path.GetTempPath() + "\\" + a_StreamerName + ".xml";
			}
			else
			{
				sPath = a_ConfigPath + "\\" + a_StreamerName + ".xml";
			}

			m_bStreaming = false;
			m_VideoDeviceIndex = a_VideoDeviceIndex;
			// The HTTP port is derived from the device index, so device 0 uses port 8080 and
			// device 2 uses port 8082.
			m_Streamer = new StreamerContainer(new AsfStream.Streamer(sPath, a_VideoDeviceIndex, a_VideoDeviceIndex + 8080));
		}
		#endregion
		#region Destructor
		/// <summary>
		/// Destroy the local streamer object.
		/// </summary>
		private void Destroy()
		{
			// The stream is stopped before m_Streamer is cleared, because StopStream dereferences
			// it.
			StopStream();
			m_Streamer = null;
			// The form belongs to the thread that shows the dialog, so Close is marshalled onto
			// that thread.
			if (null != m_Form) m_Form.Invoke(new MethodInvoker(m_Form.Close));
			m_Form = null;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Execute the given local streamer command with the given properies.
		/// </summary>
		/// <param name="a_Command">Command to execute</param>
		/// <param name="a_Properties">Properties to use</param>
		/// <param name="a_StatusList">List of streamer related status variables; null if not needed/returned</param>
		/// <param name="a_FileList">List of files; null if not needed/returned</param>
		public void Command(Commands a_Command, StreamerProperties a_Properties, ref ArrayList a_StatusList, ref ArrayList a_FileList)
		{
			switch (a_Command)
			{
				case Commands.StartStream:
					{
						StartStream();
						break;
					}
				case Commands.StopStream:
					{
						StopStream();
						break;
					}
				case Commands.GetStatus:
					{
						// Each GetStatus replaces the caller's list with a new one holding a
						// single table of fixed values.
						a_StatusList = new ArrayList();
						Hashtable table = new Hashtable();
						table[Properties.Name] = "Tutor video stream";
						table[Properties.Source] = HttpTexts.Values.Source.Local;
						table[Properties.Device] = "";
						table[Properties.Account] = "0";
						table[Properties.Quality] = HttpTexts.Values.Quality.Best;
						table[Properties.Size] = HttpTexts.Values.Size.D1;
						table[Properties.Deinterlace] = HttpTexts.Values.Deinterlace.X;
						table[Properties.Norm] = HttpTexts.Values.Norm.PAL;
						a_StatusList.Add(table);
						break;
					}
				case Commands.GetFiles:
					{
						a_FileList = new ArrayList();
						break;
					}
				case Commands.GetConfiguration:
					{
						break;
					}
				case Commands.SetConfiguration:
					{
						// The MMS URL is written into the passed properties, so the caller reads
						// it back from the same object.
						a_Properties[Properties.MMS] = m_Streamer.Streamer.GetMmsURLIP();
						break;
					}
				case Commands.KeyPressed:
					{
						break;
					}
				case Commands.KeyReleased:
					{
						break;
					}
				case Commands.LeftMouseButtonPressed:
					{
						break;
					}
				case Commands.RightMouseButtonPressed:
					{
						break;
					}
				case Commands.LeftMouseButtonReleased:
					{
						break;
					}
				case Commands.RightMouseButtonReleased:
					{
						break;
					}
				case Commands.MouseMove:
					{
						break;
					}
				case Commands.ToggleStreaming:
					{
						// Toggling goes through the Start/Stop commands, so their already-running
						// and already-stopped guards still apply.
						if (true == m_bStreaming)
						{
							Command(Commands.StopStream, a_Properties, ref a_StatusList, ref a_FileList);
						}
						else
						{
							Command(Commands.StartStream, a_Properties, ref a_StatusList, ref a_FileList);
						}
						break;
					}
				case Commands.ShowSettingsForm:
					{
						break;
					}
				default:
					{
						// When called from the worker, this exception is caught there and the done
						// event is still set.
						throw new CommandUnknownException();
					}
			}
		}
		/// <summary>
		/// Start the streamer.
		/// </summary>
		public void StartStream()
		{
			if (false == m_bStreaming)
			{
				m_bStreaming = true;
				m_Streamer.Streamer.Start();
			}
		}
		/// <summary>
		/// Stop the streamer.
		/// </summary>
		public void StopStream()
		{
			if (true == m_bStreaming)
			{
				m_bStreaming = false;
				m_Streamer.Streamer.Stop();
			}
		}
		/// <summary>
		/// Show the settings form for the streamer.
		/// </summary>
		public void ShowSettingsForm()
		{
			if (null == m_Form)
			{
				m_Form = new StreamSettingsForm(m_Streamer);
				m_Form.TopMost = true;
				#region Show form in 'modal' way but without blocking parent form.
				// ActiveForm can be null when no form of this application is active; the dialog is
				// then shown without a parent.
				Form parent = Form.ActiveForm;
				ShowDialogCrossThread(parent, m_Form);
				if (null != m_Form) m_Form.BringToFront();	// Destroy may have closed and cleared it
				#endregion
				// Clearing the form lets a later call create a new one; while it is set, further
				// calls do nothing.
				m_Form = null;
			}
		}
		/// <summary>
		/// Show a modal StreamSettingsForm without blocking the specified parent.
		/// </summary>
		/// <param name="parent">Parent form</param>
		/// <param name="dialog">Form dialog to show</param>
		public delegate void delegateShowDialogCrossThread(Form parent, Form dialog);

		public void ShowDialogCrossThread(Form parent, Form dialog)
		{
			if (dialog.InvokeRequired == true)
			{
				object[] arguments = { parent, dialog };
				// The call is re-posted to the dialog's thread and returns at once, without
				// waiting for the dialog to close.
				dialog.BeginInvoke(new delegateShowDialogCrossThread(ShowDialogCrossThread), arguments);
			}
			else
			{
				// Showing with an owner can throw, for example when the owner lives on another
				// thread; the dialog is then shown without an owner.
				if ((null != parent) && (null != dialog)) try { dialog.ShowDialog(parent); } catch (Exception) { dialog.ShowDialog(); }
				else if (dialog != null) dialog.ShowDialog();
			}
		}
		/// <summary>
		/// Get array list of available video devices.
		/// </summary>
		/// <returns>Array list of strings</returns>
		public static ArrayList GetVideoDevices()
		{
			return VideoCapture.VideoDevices;
		}
		#endregion
		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion
	/// <summary>
	/// Helper class for threaded commands.
	/// </summary>
	class WorkerCommand
	{
		public WorkerCommands Cmd;
		public int StreamerId;
		public string StreamerName;
		public System.Threading.AutoResetEvent DoneEvent;	// Notificatoin of worker thread done.

		// Actions
		public Commands paramCommand;
		public StreamerProperties paramProperties;

		public WorkerCommand()
		{
			DoneEvent = null;
		}
	}

	/// <summary>
	/// API Description for StreamerControl.ocx communication.
	/// </summary>
	public class StreamerControl : IDisposable
	{
		#region Members
		private ArrayList m_StreamStatusList = null;		// Streaming status
		private ArrayList m_StreamFileList = null;			// Streamed file list
		private Object m_streamercontrol_lock = "streamercontrol.lock";
		private Thread m_WorkerThread;						// Worker thread.
		private bool m_WorkerActive = false;				// Worker thread alive/dead indication.
		private ArrayList m_WorkerQueue;					// Worker queue.
		private AutoResetEvent m_Command;					// Worker queue command event.

		private ArrayList m_LocalStreamers = null;			// Available local streamers with local configurtaiton options.
		private ArrayList m_StreamServers = null;			// List of available 'streamed' streamers (both local and remote).
		private string m_ConfigPath = null;					// Path to config file(s) for local streamers.
		#endregion
		#region Constructor / Destructor
		/// <summary>
		/// Create streamer control with default values.
		/// </summary>
		public StreamerControl()
		{
			m_ConfigPath = null;
			m_StreamServers = new ArrayList();
			m_WorkerActive = false;
			ActivateWorker(true);
		}
		/// <summary>
		/// Destructor.
		/// </summary>
		private void Destroy()
		{
			ActivateWorker(false);
		}
		#endregion
		#region Streamer servers
		/// <summary>
		/// Add or update server setup from property list retrieved via radio messages(send to us).
		/// -Add if not already present (based on server/head unit name).
		/// </summary>
		/// <param name="a_ServerInfo">Server property list</param>
		public void AddServer(Hashtable a_ServerInfo)
		{
			lock (m_StreamServers)
			{
				// Matching is case-insensitive on the HU name; an entry without a string HU value
				// throws here.
				string sSearch = (a_ServerInfo[Properties.HU] as string).ToLowerInvariant();
				int i = 0;
				for (; i < m_StreamServers.Count; i++)
				{
					if ((((m_StreamServers[i] as Hashtable)[Properties.HU] as string).ToLowerInvariant()).Equals(sSearch) == true)
					{
						//
						// Replace
						//
						m_StreamServers[i] = a_ServerInfo;
						break;
					}
				}
				// i only equals Count when the loop finished without a match.
				if (i == m_StreamServers.Count)
				{
					//
					// no match
					//
					m_StreamServers.Add(a_ServerInfo);
				}
			}
		}
		/// <summary>
		/// Remove the specified server from the server list.
		/// </summary>
		/// <param name="a_ServerName">Server name</param>
		public void RemoveServer(string a_ServerName)
		{
			lock (m_StreamServers)
			{
				for (int i = 0; i < m_StreamServers.Count; i++)
				{
					if ((((m_StreamServers[i] as Hashtable)[Properties.HU] as string).ToLowerInvariant()).Equals(a_ServerName.ToLowerInvariant()) == true)
					{
						// Entries carrying a StreamerId are local device streamers and are never
						// removed here.
						if (((m_StreamServers[i] as Hashtable).ContainsKey(Properties.StreamerId) == true))
						{
							//
							// Don't remove locals
							//
							break;
						}
						m_StreamServers.RemoveAt(i);
						break;
					}
				}
			}
		}
		#endregion
		#region Local streamer properties
		/// <summary>
		/// Show settings dialog for specified local streamer.
		/// </summary>
		/// <param name="a_iStreamerId">Streamer id</param>
		public void ShowLocalStreamerSettingsForm(int a_iStreamerId)
		{
			if (m_LocalStreamers != null)
			{
				WorkerCommand cmd = new WorkerCommand();
				cmd.Cmd = WorkerCommands.ShowStreamerCustomization;
				cmd.StreamerId = a_iStreamerId;
				QueueCommand(cmd);
			}
		}
		/// <summary>
		/// Add a local streamer for each available video device; its streamer id is the device index.
		/// </summary>
		public void AddLocalStreamers()
		{
			// Any earlier local streamer list is replaced. Each device's streamer id is its index
			// in the device list.
			m_LocalStreamers = new ArrayList();
			ArrayList devices = LocalStreamer.GetVideoDevices();
			for (int i = 0; i < devices.Count; i++)
			{
				Hashtable server = new Hashtable();
				server[Properties.HU] = devices[i];
				server[Properties.StreamerId] = i;
				AddServer(server);

				WorkerCommand cmd = new WorkerCommand();
				cmd.Cmd = WorkerCommands.Add;
				cmd.StreamerId = i;
				cmd.StreamerName = devices[i] as string;
				QueueCommand(cmd);
			}
		}
		/// <summary>
		/// Execute the given command on the specified local streamer and wait until it is done.
		/// </summary>
		/// <param name="a_iStreamerId">Streamer id</param>
		/// <param name="a_Command">Command to execute</param>
		/// <param name="a_Properties">Properties to use</param>
		public void ExecuteLocalStreamerCommand(int a_iStreamerId, Commands a_Command, StreamerProperties a_Properties)
		{
			if (m_LocalStreamers != null)
			{
				WorkerCommand cmd = new WorkerCommand();
				cmd.Cmd = WorkerCommands.ExecuteDirectStreamerCommand;
				cmd.StreamerId = a_iStreamerId;
				cmd.paramCommand = a_Command;
				cmd.paramProperties = a_Properties;
				cmd.DoneEvent = new AutoResetEvent(false);
				QueueCommand(cmd);
				// This blocks until the worker has run the command; the status and file lists are
				// filled only after it returns.
				cmd.DoneEvent.WaitOne();
			}
		}
		/// <summary>
		/// Set path where to store local streamer configuration files.
		/// -should be like "C:\temp\" (ending with a backslash)
		/// </summary>
		/// <param name="a_Path">Valid complete path to existing directory</param>
		public void SetLocalStreamerConfigFilePath(string a_Path)
		{
			m_ConfigPath = a_Path;
			// This guarantees a trailing backslash, so "C:\temp" becomes "C:\temp\".
			if (false == a_Path.EndsWith("\\"))
			{
				m_ConfigPath += "\\";
			}
		}
		#endregion
		#region Private
		private void SendCommand(string a_Line, ref string a_Response)
		{
			WebRequest req = WebRequest.Create(a_Line);
			req.Credentials = CredentialCache.DefaultCredentials;
			// Timeout is in milliseconds (5 seconds).
			req.Timeout = 5000;

			WebResponse resp = req.GetResponse();
			Stream stm = resp.GetResponseStream();
			StreamReader reader = new StreamReader(stm);
			a_Response = reader.ReadToEnd();
			reader.Close();
			stm.Close();
			resp.Close();

			// A failed login is detected from the response text, not from the HTTP status.
			if (a_Response.IndexOf(HttpTexts.Templates.ErrorLoginFailed) != -1)
			{
				throw new LoginException();
			}
		}
		#endregion
		#region Status Properties
		/// <summary>
		/// Get list of stream servers (both local and remote).
		/// </summary>
		public ArrayList StreamServers
		{
			get { return m_StreamServers; }
		}
		/// <summary>
		/// Get stream status list.
		/// </summary>
		public ArrayList StreamStatusList
		{
			get { return m_StreamStatusList; }
		}
		/// <summary>
		/// Get stream file list.
		/// </summary>
		public ArrayList StreamFileList
		{
			get { return m_StreamFileList; }
		}
		#endregion
		#region Worker thread
		/// <summary>
		/// Activate the streamers (worker thread).
		/// </summary>
		/// <param name="a_Activate">Activate == true, Deactivte == false</param>
		private void ActivateWorker(bool a_Activate)
		{
			// Nothing happens when the state is unchanged. Deactivating only clears the flag, and
			// the worker thread ends on its own.
			if (a_Activate != m_WorkerActive)
			{
				m_WorkerActive = a_Activate;
				if (a_Activate == true)
				{
					m_WorkerQueue = new ArrayList();
					m_Command = new AutoResetEvent(false);
					m_WorkerThread = new Thread(WorkerThread);
					// STA is set because WinForms work runs on this thread.
					m_WorkerThread.ApartmentState = ApartmentState.STA;
					m_WorkerThread.Start();
				}
			}
		}
		/// <summary>
		/// Worker thread.
		/// </summary>
		private void WorkerThread()
		{
			WorkerCommand cmd;
			LocalStreamer streamer;
			ArrayList queue = null;

			while (m_WorkerActive == true)
			{
				//
				// wait for something to do
				//
				m_Command.WaitOne(100, false);
				//
				// split queue into local queue so caller isn't kept waiting for done events
				//
				lock (m_Command)
				{
					// The queue is copied and cleared under the same lock QueueCommand takes, so
					// callers can keep queueing while this batch runs without holding the lock.
					queue = m_WorkerQueue.Clone() as ArrayList;
					m_WorkerQueue.Clear();
				}

				for (int i = 0; i < queue.Count; i++)
				{
					cmd = queue[i] as WorkerCommand;
					try
					{
						//
						// Perform work
						//
						switch (cmd.Cmd)
						{
							case WorkerCommands.Add:
								{
									// Add commands run in queue order, so each streamer's list
									// index equals its streamer id, which the other cases rely on
									// when indexing m_LocalStreamers.
									m_LocalStreamers.Add(new LocalStreamer(cmd.StreamerId, cmd.StreamerName, m_ConfigPath));
									break;
								}
							case WorkerCommands.ShowStreamerCustomization:
								{
									streamer = (m_LocalStreamers[cmd.StreamerId] as LocalStreamer);
									Thread dialog = new Thread(streamer.ShowSettingsForm);	// own thread, so the dialog doesn't block the worker
									// The settings dialog is a WinForms form, so its thread is STA
									// too.
									dialog.ApartmentState = ApartmentState.STA;
									dialog.Start();
									break;
								}
							case WorkerCommands.ExecuteDirectStreamerCommand:
								{
									streamer = (m_LocalStreamers[cmd.StreamerId] as LocalStreamer);
									// Results are written by reference into this control's fields
									// and are read through StreamStatusList and StreamFileList.
									streamer.Command(cmd.paramCommand, cmd.paramProperties, ref m_StreamStatusList, ref m_StreamFileList);
									break;
								}
							default:
								{
									break;
								}
						}
					}
					catch (Exception)
					{
						//
						// remove streamer from stream server list
						//
						if (cmd.Cmd == WorkerCommands.Add)
						{
							m_LocalStreamers.Add(null);	// keep streamer id == list index
							lock (m_StreamServers)
							for (int j = 0; j < m_StreamServers.Count; j++)
							{
								Hashtable streamerTable = m_StreamServers[j] as Hashtable;
								if ((streamerTable.Contains(Properties.StreamerId) == true) && (Convert.ToInt32(streamerTable[Properties.StreamerId]) == cmd.StreamerId))
								{
									// The failed device's server entry is removed so it is not
									// offered as a local streamer.
									m_StreamServers.RemoveAt(j);
									break;
								}
							}
						}
					}
					finally
					{
						// This runs in finally, so a caller blocked in ExecuteLocalStreamerCommand
						// is released even when the command threw.
						AutoResetEvent done = cmd.DoneEvent;
						if (done != null)
						{
							done.Set();
						}
					}
				}
			}
			// Local streamers are disposed on the worker thread after the loop ends; null entries
			// come from failed Adds.
			if (null != m_LocalStreamers)
			{
				foreach (LocalStreamer local in m_LocalStreamers)
				{
					if (null != local) local.Dispose();
				}
			}
			m_Command = null;
			m_WorkerQueue = null;
		}
		/// <summary>
		/// Queue command for work in worker thread.
		/// </summary>
		/// <param name="cmd">Command to queue</param>
		private void QueueCommand(WorkerCommand cmd)
		{
			// This lock is shared with the worker's queue swap, so no command is lost between its
			// copy and clear.
			lock (m_Command)
			{
				m_WorkerQueue.Add(cmd);
				m_Command.Set();
			}
		}
		#endregion
		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
