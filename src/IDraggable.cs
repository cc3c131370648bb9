/// <summary>
/// Marks an object that DragRigidbodiesPhysically may grab while limitToDraggableRigidbodies is on.
/// </summary>
public interface IDraggable
{
}
