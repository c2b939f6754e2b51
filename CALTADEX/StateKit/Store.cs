namespace CALTADEX.StateKit;

/// <summary>
/// Holds one state. Dispatch runs the reducer on the state and the action, keeps the result and
/// hands it to the change callback; ReplaceState does the same with a given state (undo, redo).
/// The constructor does not call the callback.
/// </summary>
public class Store<S, A>
{
    private readonly Func<S, A, S> reducer;
    private readonly Action<S> onChange;

    public Store(S initialState, Func<S, A, S> reducer, Action<S> onChange)
    {
        State = initialState;
        this.reducer = reducer;
        this.onChange = onChange;
    }

    public S State { get; private set; }

    public void Dispatch(A action)
    {
        State = reducer(State, action);
        onChange(State);
    }

    public void ReplaceState(S state)
    {
        State = state;
        onChange(State);
    }
}
