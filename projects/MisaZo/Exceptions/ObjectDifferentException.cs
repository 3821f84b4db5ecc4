/*
 * Exception with no message or data of its own, told apart only by its type.
 */
using System;

namespace MisaZo.Exceptions
{
	public class ObjectDifferentException : Exception
	{
		public ObjectDifferentException()
		{
		}
	}
}
