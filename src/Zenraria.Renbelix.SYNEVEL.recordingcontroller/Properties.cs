using System;
using System.Collections;

namespace Streamer
{
	/// <summary>
	/// Keys of the status, server and streamer property tables.
	/// </summary>
	public enum Properties
	{
		Name,
		Source,
		Device,
		Account,
		Quality,
		Size,
		Deinterlace,
		Norm,
		MMS,
		HU,
		StreamerId
	}
	/// <summary>
	/// Streamer property table, keyed by Properties.
	/// </summary>
	public class StreamerProperties : Hashtable
	{
	}
}
