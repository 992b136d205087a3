/*
 * Declares LogEvent, a delegate whose handlers receive one ILogEntry.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main
{
    public delegate void LogEvent(ILogEntry entry);
}
