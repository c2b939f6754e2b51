namespace CALTADEX.StateKit;

/// <summary>
/// Snapshots pushed after each change. Undo steps back to the snapshot before the current one and
/// Redo forward again; a Push after an Undo drops the snapshots that could have been redone.
/// </summary>
public class UndoList<T>
{
    private readonly List<T> entries = new();
    private int current = -1;

    public bool CanUndo => current > 0;

    public bool CanRedo => current < entries.Count - 1;

    public void Push(T state)
    {
        entries.RemoveRange(current + 1, entries.Count - current - 1);
        entries.Add(state);
        current = entries.Count - 1;
    }

    /// <summary>
    /// Throws InvalidOperationException when CanUndo is false.
    /// </summary>
    public T Undo()
    {
        if (!CanUndo) throw new InvalidOperationException("Nothing to undo");
        return entries[--current];
    }

    /// <summary>
    /// Throws InvalidOperationException when CanRedo is false.
    /// </summary>
    public T Redo()
    {
        if (!CanRedo) throw new InvalidOperationException("Nothing to redo");
        return entries[++current];
    }

    public void Clear()
    {
        entries.Clear();
        current = -1;
    }
}
