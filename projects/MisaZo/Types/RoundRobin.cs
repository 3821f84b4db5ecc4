using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MisaZo.Types
{
	/// <summary>
	/// Invokes actions in order in a round-robin fashion, repeating as necessary.
	/// </summary>
	public class RoundRobin
	{
		private readonly Action[] _actions;
		private int _index;

		/// <summary>
		/// Initializes a new instance of the <see cref="RoundRobin" /> class.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <exception cref="System.ArgumentException">At least one action required.;actions</exception>
		public RoundRobin(params Action[] actions)
		{
			// The caller's array is kept, not copied, so later changes to it show up here.
			if (actions.Length < 1) throw new ArgumentException("At least one action required.", nameof(actions));

			_actions = actions;
			_index = 0;
		}

		/// <summary>
		/// Executes the next action.
		/// </summary>
		public void Execute()
		{
			_actions[_index]();
			// Wraps around: with 3 actions, the indexes run 0, 1, 2, 0. The index advances only
			// after the action returns, so an action that throws is retried on the next call.
			_index = (_index + 1) % _actions.Length;
		}
	}

	/// <summary>
	/// Invokes a delegate of a certain type in order in a round-robin fashion, repeating as necessary.
	/// </summary>
	/// <typeparam name="TDelegate">The type of delegate.</typeparam>
	public class RoundRobin<TDelegate>
		where TDelegate : Delegate
	{
		private int _index;
		private readonly TDelegate[] _actions;

		/// <summary>
		/// Initializes a new instance of the <see cref="RoundRobin{TDelegate}"/> class.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <exception cref="System.ArgumentException">At least one action required.;actions</exception>
		public RoundRobin(params TDelegate[] actions)
		{
			_index = 0;
			if (actions.Length < 1) throw new ArgumentException("At least one action required.", nameof(actions));
			_actions = actions;
			// Delegate signature (e.g. Action<int, string>)
			var invokeMethod = typeof(TDelegate).GetMethod(nameof(Action.Invoke));

			// Parameter list: (int p0, string p1)
			var delegateParameters = invokeMethod.GetParameters()
				.Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType))
				.ToArray();

			// return _actions[index](p0, p1)
			Execute = System.Linq.Expressions.Expression.Lambda<TDelegate>(
				System.Linq.Expressions.Expression.Call(
					System.Linq.Expressions.Expression.Call(
						System.Linq.Expressions.Expression.Constant(this),
						Helpers.Info.Of<RoundRobin<TDelegate>>().Method(_ => _.GetNext())),
					invokeMethod,
					delegateParameters), delegateParameters).Compile();
		}

		/// <summary>
		/// Gets the delegate to invoke next.
		/// </summary>
		/// <value>
		/// The execute.
		/// </value>
		public TDelegate Execute { get; }

		private TDelegate GetNext()
		{
			var res = _actions[_index];
			// Here the index advances before the delegate runs, so a delegate that throws is still
			// passed over next time.
			_index = (_index + 1) % _actions.Length;
			return res;
		}
	}
}
