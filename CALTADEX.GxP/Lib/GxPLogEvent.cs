using System;

namespace CALTADEX.GxP.Lib
{
    /// <summary>
    /// One entry of the audit log.
    /// </summary>
    public record GxPLogEvent
    {
        public DateTime timestamp { get; init; }
        public string vcuser { get; init; }
        public string winuser { get; init; }
        public string machine { get; init; }
        public string logaction { get; init; }
        public string logcontent { get; init; }
    }
}
