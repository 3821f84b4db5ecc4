namespace MisaZo.Helpers
{
	public delegate object ObjectCreatorDelegate();

	/// <summary>
	/// Receives the creation arguments as one object array.
	/// </summary>
	public delegate object ObjectParameterizedCreatorDelegate(object[] parameters);
}
