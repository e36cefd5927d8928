/*
 * Logging interface whose constructor and methods all have empty bodies, so calls record nothing.
 */
using UnityEngine;

namespace Battle
{
	public class Logger
	{
		public Logger(string file, bool add)
		{
		}
			
		//------------------------------------------------------------//
		//info
		public void Info(string message)
		{
		}

		public void Warn(string message)
		{
		}
		
		public void Error(string message)
		{
		}

		public void Dispose()
		{
		}
	}
}
