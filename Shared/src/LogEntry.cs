/*
 * Bindable record of one event line: sequence number, time, text and colour.
 */
using System;

namespace Shared
{
    // one line of SWEventsView
    public class LogEntry
    {
        public int Index { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public string TextColor { get; set; }
    }
}
