/*
 * States of a single touch: a press, then moves, then a release or a cancel.
 */
namespace CyveTix.App.Effects
{
	public enum SingleTouchState
	{
		Pressed,
		Moved,
		Released,
		Cancelled
	}
}
