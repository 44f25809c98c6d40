using System;

namespace Streamer
{
	/// <summary>
	/// Texts of the stream servers' HTTP interface.
	/// </summary>
	public static class HttpTexts
	{
		/// <summary>
		/// Property values.
		/// </summary>
		public static class Values
		{
			public static class Source
			{
				/// <summary>
				/// A local streamer's GetStatus entry holds this as its Source.
				/// </summary>
				public const string Local = "local";
			}
			public static class Quality
			{
				public const string Best = "best";
			}
			public static class Size
			{
				public const string D1 = "D1";
			}
			public static class Deinterlace
			{
				public const string X = "X";
			}
			public static class Norm
			{
				public const string PAL = "PAL";
			}
		}
		/// <summary>
		/// Texts that a stream server's responses hold.
		/// </summary>
		public static class Templates
		{
			public const string ErrorLoginFailed = "Login failed";
		}
	}
}
