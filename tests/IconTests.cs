using Xunit;

namespace welderix.Tests
{
  public class IconTests
  {
    [Fact]
    public void TheIconFollowsTheAgentsIdentifier()
    {
      using (var tray = new Tray())
      {
        tray.Agent.Icon = "syncing";
        Assert.True(Tray.Eventually(() => tray.Shows(Properties.Resources.pinkspinner01)));
        tray.Agent.Icon = "backingUp";
        Assert.True(Tray.Eventually(() => tray.Shows(Properties.Resources.blackspinner01)));
        tray.Agent.Icon = "signedOut";
        Assert.True(Tray.Eventually(() => tray.Shows(Properties.Resources.odrivegrey)));
        // An unknown or empty identifier keeps the icon through the next polls.
        tray.Agent.Icon = "unknown";
        System.Threading.Thread.Sleep(2500);
        tray.Agent.Icon = "";
        System.Threading.Thread.Sleep(2500);
        Assert.True(tray.Shows(Properties.Resources.odrivegrey));
        // Off Windows 10 the signed-in icon is the black one.
        tray.Agent.Icon = "signedIn";
        Assert.True(Tray.Eventually(() => tray.Shows(Properties.Resources.odriveblack)));
      }
    }
  }
}
