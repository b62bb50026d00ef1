/*
 * Checks that the view-state helpers store typed values in a StateBag, return true from a set only
 * when the value changes, and fall back to a default for a missing key, a null bag or a value of
 * another type. It also checks that they trace their calls.
 */
using System.Diagnostics;
using System.Web.UI;
using EVTARIX.Common;
using Xunit;

public class WebTests
{
    /// <summary>
    /// The level is Verbose so that the helpers' trace output is on and can be checked.
    /// </summary>
    private static readonly TraceSwitch Switch = new TraceSwitch("page", "test", "Verbose");

    [Fact]
    public void ViewStateKeepsTypedValues()
    {
        var viewState = new StateBag();
        using (var trace = new TraceCapture())
        {
            Assert.True(TIWeb.ViewStateSet(Switch, viewState, "Page", "Title", "hello"));
            Assert.False(TIWeb.ViewStateSet(Switch, viewState, "Page", "Title", "hello"));
            Assert.Equal("hello", TIWeb.ViewStateGetString(Switch, viewState, "Page", "Title"));

            Assert.True(TIWeb.ViewStateSet(Switch, viewState, "Page", "Count", 3));
            Assert.False(TIWeb.ViewStateSet(Switch, viewState, "Page", "Count", 3));
            Assert.Equal(3, TIWeb.ViewStateGetInt(Switch, viewState, "Page", "Count"));

            Assert.True(TIWeb.ViewStateSet(Switch, viewState, "Page", "Shown", true));
            Assert.False(TIWeb.ViewStateSet(Switch, viewState, "Page", "Shown", true));
            Assert.True(TIWeb.ViewStateGetBoolean(Switch, viewState, "Page", "Shown"));

            // Expected trace format is the first name, a dot, set_ or get_ plus the key, with a
            // set value quoted.
            Assert.Contains("Page.set_Title(\"hello\")", trace.Text);
            Assert.Contains("Page.get_Count", trace.Text);
        }
    }

    [Fact]
    public void MissingValuesGiveTheDefault()
    {
        var viewState = new StateBag();

        Assert.Equal(string.Empty, TIWeb.ViewStateGetString(Switch, viewState, "Page", "Title"));
        Assert.Equal(7, TIWeb.ViewStateGetInt(Switch, viewState, "Page", "Count", 7));
        // A null bag gives the passed default on read and false on write.
        Assert.True(TIWeb.ViewStateGetBoolean(Switch, null, "Page", "Shown", true));
        Assert.False(TIWeb.ViewStateSet(Switch, null, "Page", "Title", "hello"));
    }

    [Fact]
    public void ValueOfAnotherTypeGivesTheDefaultAndIsReported()
    {
        var viewState = new StateBag();
        // A string stored under Count and an int stored under Title give each typed getter a
        // mismatched type.
        viewState["Count"] = "three";
        viewState["Title"] = 3;
        using (var trace = new TraceCapture())
        {
            Assert.Equal(5, TIWeb.ViewStateGetInt(Switch, viewState, "Page", "Count", 5));
            Assert.False(TIWeb.ViewStateGetBoolean(Switch, viewState, "Page", "Count"));
            Assert.Equal("none", TIWeb.ViewStateGetString(Switch, viewState, "Page", "Title", "none"));
            // Setting an int over a stored string is expected to fail and to be traced as an
            // error.
            Assert.False(TIWeb.ViewStateSet(Switch, viewState, "Page", "Count", 4));

            Assert.Contains("Error, ", trace.Text);
        }
    }
}
