/*
 * Exception type adding no message, data or members beyond Exception.
 */
using System;

namespace ZALRIVO.Common.Exceptions
{
	public class MissingDependencyException : Exception
	{
		public MissingDependencyException()
		{

		}
	}
}
