/*
 * Delegate types for custom equality checks and wheel-change notifications.
 */
namespace ElvoTra.Base
{
	public delegate bool EqualityComparison<T>(T aObj1, T aObj2);

	public delegate void WheelChangeEvent(WheelChangeEventArgs e);
}
