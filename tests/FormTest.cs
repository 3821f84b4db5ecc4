using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary> Reaches a form's designer fields and raises control events the way a user's input does. </summary>
	static class FormTest
	{
		/// <summary>
		/// Reads instance fields, public or not, declared on the runtime type; a private field of a
		/// base class is not found this way, and an unknown name ends in a NullReferenceException.
		/// </summary>
		public static T Field<T>(object owner, string name)
			=> (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

		/// <summary> Lets timers and posted calls run until the condition holds (at most 15 s). </summary>
		public static void WaitFor(System.Func<bool> condition)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!condition() && watch.Elapsed < System.TimeSpan.FromSeconds(15))
				Application.DoEvents();
			// Asserted once more after the loop, so that a timeout fails the test instead of
			// returning.
			Xunit.Assert.True(condition());
		}

		/// <summary>
		/// The On... method is matched on the exact runtime type of e.
		/// </summary>
		public static void Raise(Control control, string onEvent, System.EventArgs e)
			=> control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
	}
}
