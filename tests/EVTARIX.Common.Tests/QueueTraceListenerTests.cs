/*
 * Sends trace events through TIQueueTraceListener and reads them back as xml from the in-memory
 * queues. The queues are shared by path across the process, so a MessageQueue opened by the test
 * sees what the listener sent. Messages come out in the order they were written, and each body is
 * one xml element whose attributes and children the tests check.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Messaging;
using System.Xml;
using EVTARIX.Common;
using Xunit;

public class QueueTraceListenerTests
{
    /// <summary>
    /// Takes the oldest message from the path's queue, decodes its UTF-16 body with
    /// ActiveXMessageFormatter, checks the trace label and returns the root element. An empty queue
    /// makes Receive throw InvalidOperationException.
    /// </summary>
    private static XmlElement Receive(string path)
    {
        Message message = new MessageQueue(path, false) { Formatter = new ActiveXMessageFormatter() }.Receive();
        Assert.Equal("EVTARIX-TRACE", message.Label);
        var document = new XmlDocument();
        document.LoadXml((string)message.Body);
        return document.DocumentElement;
    }

    [Fact]
    public void TraceSourceEventsReachTheDefaultQueueAsXml()
    {
        string path = @"FormatName:DIRECT=OS:.\private$\tracequeue";
        var source = new TraceSource("orders", SourceLevels.All);
        source.Listeners.Clear();
        // A listener without initializeData writes to the queue at the default path held in path,
        // which the test reads below.
        source.Listeners.Add(new TIQueueTraceListener { Name = "queue" });

        // These six calls produce six messages, which are read back below in the same order.
        source.TraceEvent(TraceEventType.Warning, 7, "value {0}", 42);
        source.TraceData(TraceEventType.Information, 8, "first", 2);
        source.Listeners["queue"].WriteLine("hello", "billing");
        // A format text with null arguments is kept as written, braces included. A null data item
        // and a null message each become an empty data element.
        source.TraceEvent(TraceEventType.Information, 11, "plain {text}", null);
        source.TraceData(TraceEventType.Information, 9, "first", null);
        source.TraceEvent(TraceEventType.Information, 10, null);
        source.Close();

        XmlElement trace = Receive(path);
        Assert.Equal("7", trace.GetAttribute("id"));
        Assert.Equal("Warning", trace.GetAttribute("type"));
        Assert.Equal("value 42", trace["data"].InnerText);
        Assert.Equal("orders", trace["source"].InnerText);
        Assert.Equal("default", trace["category"].InnerText);
        // The stack element's text includes the TraceEvent call that raised the event.
        Assert.Contains("TraceEvent", trace["stack"].InnerText);

        trace = Receive(path);
        Assert.Equal("8", trace.GetAttribute("id"));
        XmlNodeList data = trace.SelectNodes("data");
        Assert.Equal(new[] { "first", "2" }, new[] { data[0].InnerText, data[1].InnerText });

        trace = Receive(path);
        Assert.Equal("hello", trace["message"].InnerText);
        Assert.Equal("billing", trace["category"].InnerText);

        Assert.Equal("plain {text}", Receive(path)["data"].InnerText);
        Assert.Equal(new[] { "first", "" }, Receive(path).SelectNodes("data").Cast<XmlNode>().Select(d => d.InnerText));
        Assert.Equal(string.Empty, Receive(path)["data"].InnerText);
    }

    [Fact]
    public void InitializeDataNamesAnotherQueue()
    {
        // A fresh GUID in the queue name keeps messages from other tests out of this queue.
        string queueName = @".\private$\" + Guid.NewGuid();
        var listener = new TIQueueTraceListener();
        listener.Attributes["initializeData"] = queueName;

        // Fail with a detail writes two message elements, the message first and then the detail.
        listener.Fail("broken", "details");

        XmlElement trace = Receive("FormatName:DIRECT=OS:" + queueName);
        XmlNodeList messages = trace.SelectNodes("message");
        Assert.Equal(new[] { "broken", "details" }, new[] { messages[0].InnerText, messages[1].InnerText });

        // A configuration hands initializeData to the constructor that takes a string.
        new TIQueueTraceListener(queueName).Fail("configured");
        Assert.Equal("configured", Receive("FormatName:DIRECT=OS:" + queueName)["message"].InnerText);
    }
}
