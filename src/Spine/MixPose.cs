/*
 * The pose an animation mixes from: setup, current or current layered.
 */
namespace Spine {
	public enum MixPose {
		Setup,
		Current,
		CurrentLayered
	}
}
