/*
 * Anything with a parameterless Update step, such as a Spine constraint.
 */
namespace Spine { 
	public interface IUpdatable {
		void Update ();
	}
}
