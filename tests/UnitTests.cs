/*
 * Tests for AutoSizingLabel and AppService. The label test runs on the shared UI thread that Tray
 * keeps, and checks that height tracks the word-wrapped text plus vertical padding. The service
 * tests talk to a loopback Agent and expect a parsed reply for a request, and null when no reply
 * comes, the reply is bad, or nothing is listening.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace welderix.Tests
{
  public class AutoSizingLabelTests
  {
    [Fact]
    public async System.Threading.Tasks.Task HeightFollowsTheWrappedTextAtTheCurrentWidth()
    {
      await Tray.OnUIThread(() =>
      {
        var label = new AutoSizingLabel { Width = 60, Padding = new Padding(0, 3, 0, 5) };
        label.Text = "one two three four five six seven eight nine ten";
        int narrow = label.Height;
        var measured = TextRenderer.MeasureText(label.Text, label.Font, new Size(60, int.MaxValue), TextFormatFlags.WordBreak);
        // The 8 is the vertical padding: 3 at the top plus 5 at the bottom.
        Assert.Equal(measured.Height + 8, narrow);
        label.Width = 1000;
        Assert.True(label.Height < narrow);
        int wide = label.Height;
        label.Font = new Font(label.Font.FontFamily, label.Font.Size * 3);
        Assert.True(label.Height > wide);
      });
    }
  }

  public class AppServiceTests
  {
    [Fact]
    public void OneWayGivesNullAndARequestGivesTheReplyLine()
    {
      using (var agent = new Agent())
      {
        var service = new AppService(agent.Port);
        var parameters = new Dictionary<string, object> { { "threshold", "small" } };
        // Agent writes no reply for this command, so the true (one-way) call returns null.
        Assert.Null(service.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, parameters, true));
        Assert.Equal("small", agent.WaitFor(Commands.SET_PLACEHOLDER_THRESHOLD)["threshold"]);
        var reply = service.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ITEMS, null, false);
        Assert.Equal("welderix 1.0", reply["productVersion"]);
        // Both commands were recorded, including the one-way one.
        Assert.Equal(2, agent.Received.Count);
      }
    }

    [Fact]
    public void NoAgentNoReplyAndABadReplyGiveNull()
    {
      using (var agent = new Agent())
      {
        var service = new AppService(agent.Port);
        // A null Status makes Agent close the connection without writing a line.
        agent.Status = null;
        Assert.Null(service.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ITEMS, null, false));
        // A JSON string instead of an object counts as a bad reply.
        agent.Dev = "not an object";
        Assert.Null(service.SendCommandWithParameters(Commands.GET_DEV_SYSTEM_STATUS_ITEMS, null, false));
        agent.Dispose();
        // The listener is stopped, so the connection fails and the result is still null.
        Assert.Null(service.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ITEMS, null, false));
      }
    }
  }
}
