using System;
using System.Diagnostics;
using System.IO;

/// <summary>Collects what is written to the trace while it is open.</summary>
public sealed class TraceCapture : IDisposable
{
    private readonly StringWriter writer = new StringWriter();
    private readonly TextWriterTraceListener listener;

    public TraceCapture()
    {
        // Trace.Listeners is process-wide, so trace from any code is collected while the capture
        // is open.
        listener = new TextWriterTraceListener(writer);
        Trace.Listeners.Add(listener);
    }

    public string Text { get { return writer.ToString(); } }

    /// <summary>
    /// Removing the listener keeps later tests from writing into this capture.
    /// </summary>
    public void Dispose() { Trace.Listeners.Remove(listener); }
}
