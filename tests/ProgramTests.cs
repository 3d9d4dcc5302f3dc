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
        System.Threading.Thread.Sleep(2500);
        Assert.True(tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER) > first);
      }
    }

    [Fact]
    public void ExitSendsQuitEndsTheLoopAndRemovesTheIcon()
    {
      using (var tray = new Tray())
      {
        tray.Open();
        tray.Click("CloseMenuItem", Commands.QUIT);
        Assert.True(tray.Ended.Wait(5000));
        Assert.False(tray.NotifyIcon.Visible);
        int polls = tray.Agent.Count(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER);
        System.Threading.Thread.Sleep(2500);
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
        using (var client = new TcpClient("127.0.0.1", tray.UIPort))
        {
          var writer = new StreamWriter(client.GetStream());
          writer.WriteLine("{\"title\": \"Sync done\", \"message\": \"All up to date\"}");
          writer.Flush();
        }
        Assert.True(Tray.Eventually(() => shown != null));
        Assert.Equal("Sync done/All up to date", shown);
      }
    }
  }
}
