/*
 * An exception that carries only a message, which it passes to the base Exception.
 */
using System;

namespace Platforms
{
	public class InitializationException : Exception
	{
		public InitializationException(string message) : base(message)
		{
		}
	}
}
