/*
 * Thrown by JsonDeserializer when an abstract type cannot be resolved to a concrete class.
 */
using System;

namespace MisaZo.Json
{
	public class JsonException : Exception
	{
		public JsonException() { }
		public JsonException(string message) : base(message) { }
	}
}
