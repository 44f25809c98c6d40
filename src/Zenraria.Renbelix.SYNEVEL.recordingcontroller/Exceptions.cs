using System;

namespace Streamer.Exceptions
{
	/// <summary>
	/// A streamer was given a command it does not know.
	/// </summary>
	public class CommandUnknownException : Exception
	{
	}
	/// <summary>
	/// A stream server refused the login.
	/// </summary>
	public class LoginException : Exception
	{
	}
}
