using System;
using System.Collections.Generic;

namespace CALTADEX.GxP.Lib
{
    public enum GxPProjectState
    {
        checkedOut,
        rejected,
    }

    public enum GxPProjectEvent
    {
        checkout,
        checkoutCancel,
    }

    public record GxPProject(long id, string name, GxPProjectState state)
    {
        /// <summary>
        /// The states in which a client holds the project's data.
        /// </summary>
        public static readonly GxPProjectState[] checkedOutStates = { GxPProjectState.checkedOut };

        public override string ToString() => name;
    }

    /// <summary>
    /// One recorded transition of a project.
    /// </summary>
    public record GxPOperation(long id, long projectID, long payloadID, GxPProjectEvent projectEvent, GxPProjectState state,
        string user, DateTime timestamp, string comment, string machine, string address, string winuser)
    {
        public override string ToString() => $"{projectEvent} by {user} on {machine}, {timestamp:g}";
    }

    /// <summary>
    /// Selects projects; a null list of states selects all.
    /// </summary>
    public record GxPProjectQuery
    {
        public GxPProjectState[] projectStates { get; init; }
    }

    /// <summary>
    /// A project with its operations, oldest first.
    /// </summary>
    public record GxPProjectLog(GxPProject project, IReadOnlyList<GxPOperation> log);
}
