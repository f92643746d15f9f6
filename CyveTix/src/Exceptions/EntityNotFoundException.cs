using System;

namespace CyveTix.Exceptions
{
	/// <summary>
	/// This derives from Exception directly, so catch blocks for CalvetroException do not catch it.
	/// </summary>
	public class EntityNotFoundException : Exception
	{
		public EntityNotFoundException(string message) : base(message)
		{
		}
	}
}
