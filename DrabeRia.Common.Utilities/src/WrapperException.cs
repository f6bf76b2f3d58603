/*
 * Exception type that pairs a generic outer message with a detailed message or an existing cause.
 */
using System;

namespace DrabeRia.Common.Utilities
{
	public class WrapperException : ApplicationException
	{
		/// <summary>
		/// The detailed message goes into a new middle exception, which in turn wraps
		/// innerException.
		/// </summary>
		public WrapperException(string genericMessage, string detailedMessage, Exception innerException = null) : base(genericMessage, new Exception(detailedMessage, innerException))
		{
		}

		public WrapperException(string genericMessage, Exception innerException) : base(genericMessage, innerException)
		{
		}
	}
}
