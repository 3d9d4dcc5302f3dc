/*
 * Runs the whole tray against a test agent. The tests check the icon shown at start and the
 * two-second status polling, the Exit item ending the message loop and stopping the polls, and
 * notification lines arriving on the UI port as balloons.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace welderix.Tests
{
  public class ProgramTests
  {
    [Fact]
    public void StartShowsTheGreyIconAndPollsTheAgentEveryTwoSeconds()
    {
      using (var tray = new Tray())
      {
        Assert.Equal("welderix", tray.NotifyIcon.Text);
        Assert.True(tray.NotifyIcon.Visible);
        Assert.True(tray.Shows(Properties.Resources.odrivegrey));
        Assert.True(Tray.Eventually(() => tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER) >= 1));
        int first = tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER);
        // 2.5 seconds exceeds the two-second poll interval, so at least one more request must
        // arrive.
        System.Threading.Thread.Sleep(2500);
        Assert.True(tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER) > first);
      }
    }

    [Fact]
    public async System.Threading.Tasks.Task ExitSendsQuitEndsTheLoopAndRemovesTheIcon()
    {
      using (var tray = new Tray())
      {
        tray.Open();
        tray.Click("CloseMenuItem", Commands.QUIT);
        // WhenAny returns whichever task finishes first, so the test waits at most five seconds
        // for the loop to end.
        Assert.Same(tray.Ended, await System.Threading.Tasks.Task.WhenAny(tray.Ended, System.Threading.Tasks.Task.Delay(5000)));
        Assert.False(tray.NotifyIcon.Visible);
        int polls = tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER);
        System.Threading.Thread.Sleep(2500);
        // An unchanged count after 2.5 seconds shows the polling stopped once the loop ended.
        Assert.Equal(polls, tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER));
      }
    }

    [Fact]
    public void ALineOnTheUIPortShowsABalloonWithItsTitleAndMessage()
    {
      using (var tray = new Tray())
      {
        string shown = null;
        tray.NotifyIcon.BalloonTipShown += (sender, e) =>
        {
          // Mono draws the balloon as a window of its own, which holds the title and text.
          var balloon = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "BalloonWindow");
          shown = balloon.GetType().GetProperty("Title").GetValue(balloon) + "/" + balloon.Text;
        };
        // A bad line is dropped and the listener goes on to the next connection.
        foreach (var line in new[] { "not json", "{\"title\": \"Sync done\", \"message\": \"All up to date\"}" })
        {
          // One connection per line, because the listener reads a single line from each
          // connection.
          using (var client = new TcpClient("127.0.0.1", tray.UIPort))
          {
            var writer = new StreamWriter(client.GetStream());
            writer.WriteLine(line);
            writer.Flush();
          }
        }
        Assert.True(Tray.Eventually(() => shown != null));
        Assert.Equal("Sync done/All up to date", shown);
      }
    }
  }
}
