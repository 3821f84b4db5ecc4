namespace MisaZo.Types
{
	/// <summary> A value that the thread owning it writes (Internal) and any other thread reads (Public). </summary>
	public class ThreadSafeVariable<T>
	{
		/// <summary>
		/// Every access locks, so a read never sees a half-written value of a large T.
		/// </summary>
		private readonly object _locker = new object();
		private T _value;

		public ThreadSafeVariable() { }
		public ThreadSafeVariable(T value) { _value = value; }

		public T Internal
		{
			get { lock (_locker) return _value; }
			set { lock (_locker) _value = value; }
		}

		public T Public
		{
			get { lock (_locker) return _value; }
		}
	}
}
