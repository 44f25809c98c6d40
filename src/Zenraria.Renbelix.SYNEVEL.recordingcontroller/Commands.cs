using System;

namespace Streamer
{
	/// <summary>
	/// Commands a streamer executes.
	/// </summary>
	public enum Commands
	{
		/// <summary>
		/// A value outside this list makes LocalStreamer.Command throw CommandUnknownException.
		/// </summary>
		StartStream,
		StopStream,
		GetStatus,
		GetFiles,
		GetConfiguration,
		SetConfiguration,
		KeyPressed,
		KeyReleased,
		LeftMouseButtonPressed,
		RightMouseButtonPressed,
		LeftMouseButtonReleased,
		RightMouseButtonReleased,
		MouseMove,
		ToggleStreaming,
		ShowSettingsForm
	}
	/// <summary>
	/// Commands the worker thread executes.
	/// </summary>
	internal enum WorkerCommands
	{
		Add,
		ShowStreamerCustomization,
		ExecuteDirectStreamerCommand
	}
}
