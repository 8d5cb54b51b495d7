using System;

namespace WorkerRoles
{
    /// <summary>
    /// A state change from PreviousState to State.
    /// </summary>
    public class StateChangedEventArgs<T> : EventArgs
    {
        public T PreviousState { get; }
        public T State { get; }

        public StateChangedEventArgs(T previousState, T state)
        {
            PreviousState = previousState;
            State = state;
        }
    }
}
