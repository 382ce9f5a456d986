/// <summary>
/// Drag contracts: sources start, finish or abort a drag, and destinations accept and then perform
/// the drop.
/// </summary>
public interface IDragSource {
	IDragSource StartDrag();
	void DragPerformed(IDragDestination dst);
	void DragStoped();
}

public interface IDragSource2 {
	void DragRejected();
}

public interface IDragDestination {
	bool AcceptDrag(IDragSource source);
	bool PerformDrag(IDragSource source);
}
