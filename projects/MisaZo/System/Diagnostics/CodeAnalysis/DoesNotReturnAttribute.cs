/*
 * Declares an internal, non-inherited DoesNotReturnAttribute for methods inside the
 * System.Diagnostics.CodeAnalysis namespace.
 */
namespace System.Diagnostics.CodeAnalysis {
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	[ExcludeFromCodeCoverage]
	[DebuggerNonUserCode]
	internal sealed class DoesNotReturnAttribute : Attribute {
		public DoesNotReturnAttribute() { }
	}
}
