/*
 * An updatable Spine constraint that exposes an Order for sequencing.
 */
namespace Spine {
	public interface IConstraint: IUpdatable {
		int Order { get; }
	}	
}
