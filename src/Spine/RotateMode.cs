/*
 * Rotation modes: tangent, chain, or chain with scaling.
 */
namespace Spine {
	public enum RotateMode { Tangent, Chain, ChainScale }
}
