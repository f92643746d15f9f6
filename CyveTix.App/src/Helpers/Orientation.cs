/*
 * Screen orientations; LandScape has the same value as Landscape, so both names compare equal.
 */
namespace CyveTix.App.Helpers
{
	public enum Orientation
	{
		NotSet,
		Portrait,
		Landscape,
		LandScape = Landscape
	}
}
