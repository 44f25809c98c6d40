// Stand-in for AsfStream's video capture devices (outside code and hardware that can't be had).
using System;
using System.Collections;

namespace AsfStream
{
	/// <summary>
	/// Video capture devices of this machine.
	/// </summary>
	public static class VideoCapture
	{
		/// <summary>
		/// Get the names of the video devices; a new list on each call.
		/// </summary>
		public static ArrayList VideoDevices
		{
			get { return new ArrayList(new string[] { "Video device stand-in 0", "Video device stand-in 1" }); }
		}
	}
}
