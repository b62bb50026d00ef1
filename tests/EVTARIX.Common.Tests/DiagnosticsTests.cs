/*
 * Checks that TIDiagnostics writes trace lines gated by a switch level, and that HandleException
 * reports to both the event log and the trace. When the event log write fails, it falls back to
 * tracing the whole exception. trace.Text holds the captured trace output. The environment
 * variable changed by two tests is reset in finally blocks because it is process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVTARIX.Common;
using Xunit;

public class DiagnosticsTests
{
    [Fact]
    public void TraceLineWritesOnlyAtOrAboveTheSwitchLevel()
    {
        var traceSwitch = new TraceSwitch("orders", "test") { Level = TraceLevel.Warning };
        using (var trace = new TraceCapture())
        {
            TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Info, "hidden");
            TIDiagnostics.TraceLine(traceSwitch, TraceLevel.Warning, "first\nsecond");
            TIDiagnostics.TraceLine(null, TraceLevel.Error, "nothing");

            // Only the Warning line appears, because Info is below the switch and a null switch
            // writes nothing. The expected text is the switch name and a comma padded to a fixed
            // width, then the level, a date and time, and the message with each further line
            // indented by a tab.
            Assert.Matches(@"^orders,              Warning, \d\d/\d\d/\d{4} \d\d:\d\d:\d\d: first\n\tsecond\r?\n$", trace.Text);
        }
    }

    [Fact]
    public void HandleExceptionReachesEventLogAndTrace()
    {
        using (var folder = new TempFolder())
        using (var trace = new TraceCapture())
        {
            // The local: value points Mono's event log at files under the temp folder, which the
            // assertion then searches for the exception message.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder.Path);
            try
            {
                TIDiagnostics.HandleException(new TraceSwitch("orders", "test", "Error"), new InvalidOperationException("order lost"), "saving");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }

            Assert.Contains(Directory.GetFiles(folder.Path, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("order lost"));
            Assert.Contains("Error, ", trace.Text);
            Assert.Contains(": saving: order lost", trace.Text);
        }
    }

    [Fact]
    public void HandleExceptionTracesTheWholeExceptionWhenTheEventLogFails()
    {
        using (var folder = new TempFolder())
        using (var trace = new TraceCapture())
        {
            // The local store is the path of a file that the temp folder created, so the event log
            // cannot use it as a folder and the write fails.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder.File("not-a-folder", ""));
            try
            {
                TIDiagnostics.HandleException(new TraceSwitch("orders", "test", "Error"), new InvalidOperationException("order lost"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }

            Assert.Contains("not possible to write the error to the Event Viewer", trace.Text);
            Assert.Contains("System.InvalidOperationException: order lost", trace.Text);
        }
    }
}
