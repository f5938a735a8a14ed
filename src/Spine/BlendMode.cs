/*
 * Blend modes for Spine rendering: normal, additive, multiply or screen.
 */
namespace Spine {
	public enum BlendMode {
		Normal, Additive, Multiply, Screen
	}
}
