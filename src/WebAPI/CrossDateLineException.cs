using System;

/// <summary>
/// Raised by a request that checks the date line when the server's date is no longer the date of
/// the last request that did not check it (login, or a refresh of the player's data).
/// </summary>
public class CrossDateLineException : Exception
{
	public CrossDateLineException(DateTime baseDate, DateTime serverTime)
		: base(string.Format("The server date changed from {0:yyyy-MM-dd} to {1:yyyy-MM-dd}.", baseDate, serverTime))
	{
	}
}
