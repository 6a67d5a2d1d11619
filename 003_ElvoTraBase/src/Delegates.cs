namespace ElvoTra.Base
{
	/// <summary>
	/// Custom equality test used in place of Equals.
	/// </summary>
	public delegate bool EqualityComparison<T>(T aObj1, T aObj2);

	/// <summary>
	/// Is called on a value change even when the change is silent, and the flag tells the handler
	/// which case applies.
	/// </summary>
	public delegate void OnParameterValueChangedAlsoIfSilentFunction(bool isSilent);

	public delegate void WheelChangeEvent(WheelChangeEventArgs e);
}
