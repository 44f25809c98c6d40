using System;

namespace Streamer
{
	/// <summary>
	/// Holds a local streamer's stream module.
	/// </summary>
	internal class StreamerContainer
	{
		#region Members
		/// <summary>
		/// Stream module.
		/// </summary>
		private AsfStream.Streamer m_Streamer = null;
		#endregion
		#region Constructors
		/// <summary>
		/// Hold the given stream module.
		/// </summary>
		/// <param name="a_Streamer">Stream module</param>
		public StreamerContainer(AsfStream.Streamer a_Streamer)
		{
			// Stored without a check; StreamSettingsForm reads the address through Streamer, so a
			// null module makes building that form fail.
			m_Streamer = a_Streamer;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Get the stream module.
		/// </summary>
		public AsfStream.Streamer Streamer
		{
			get { return m_Streamer; }
		}
		#endregion
	}
}
