/*
 * Each test starts a Tray. The lambda edits the base status, and a second argument, where given,
 * is the dev reply. The test opens the menu, reads item texts by name, and clicks items. Click
 * checks that the named command reached the agent and returns the parameters sent with it, so
 * tests can index those parameters. Disposing the tray at the end of each using block ends that
 * run.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace welderix.Tests
{
  /// <summary>
  /// One test for each menu job: the menu opened by a click on the icon, items clicked by name,
  /// and the command checked where the agent received it.
  /// </summary>
  public class MenuTests
  {
    [Fact]
    public void AClickShowsTheMenuFromTheStatusAndClosingDropsIt()
    {
      // The empty object is a dev reply with no lists, which is enough for the dev status to be
      // requested outside production.
      using (var tray = new Tray(s => s["isProd"] = false, new { }))
      {
        var strip = tray.Open();
        Assert.True(strip.Visible);
        // The dev status is fetched only because isProd is false and a dev reply exists.
        Assert.True(tray.Agent.Count(Commands.GET_DEV_SYSTEM_STATUS_ITEMS) > 0);
        Assert.Equal("welderix 1.0", tray.Item("ProductVersion").Text);
        // The strip is a Windows Forms control, so it is closed on the UI thread.
        tray.OnUI(() => { strip.Close(); return 0; });
        // Closing the menu detaches the strip from the icon, so the next click builds a new one.
        Assert.Null(tray.NotifyIcon.ContextMenuStrip);

        // With no reply from the agent the menu is empty.
        tray.Agent.Status = null;
        // A null status yields a menu with no items, not an error.
        Assert.Empty(tray.Open().Items.Cast<ToolStripItem>());
      }
    }

    [Fact]
    public void TheOpenMenuFollowsFreshStatus()
    {
      using (var tray = new Tray(s => s["isProd"] = false, new { configurationPropertyList = new[] { "a" } }))
      {
        tray.Open();
        // With no sync entries, the header reads as ready in place of giving a count.
        Assert.Equal("Ready to sync new changes", tray.Item("SyncRequests").Text);
        var status = Tray.BaseStatus();
        status["isProd"] = false;
        status["syncRequests"] = new[] { new { firstItemName = "x", hasMultipleItems = false, percentComplete = 5, requestId = "s1" } };
        status["placeholderThreshold"] = "large";
        tray.Agent.Dev = new { configurationPropertyList = new[] { "a", "b" } };
        tray.Agent.Status = status;
        // The open menu picks up the new status on a later poll, so the test waits for it.
        Assert.True(Tray.Eventually(() => tray.Item("SyncRequests").Text == "Syncing changes (1)"));
        // The config submenu follows the new dev reply too.
        Assert.Equal(new[] { "a", "b" }, tray.Texts("AppStateConfig"));
        // Settings keep the values that they had when the menu opened.
        Assert.Equal("10 MB (current)", tray.Item("SmallDownloadPlaceholderThreshold").Text);
      }
    }

    [Fact]
    public void SyncShowsItsRowsAndControlsAndEachSendsItsCommand()
    {
      using (var tray = new Tray(s =>
      {
        s["remoteScanEnabled"] = false;
        s["expandRequests"] = new[] { new { name = "Projects", percentComplete = 75, requestId = "e1" } };
        s["syncRequests"] = new[] { new { firstItemName = "Report.pdf", hasMultipleItems = false, percentComplete = 40, requestId = "s1" } };
        s["refreshChildOperations"] = new[] { new { name = "Music", percentComplete = 50, operationId = "o1" } };
      }))
      {
        tray.Open();
        // 3 = one expand request + one sync request + one refresh operation.
        Assert.Equal("Syncing changes (3)", tray.Item("SyncRequests").Text);
        // Sync is enabled and remote scan is not, so the controls offer to stop sync and to enable
        // scanning. After the log item and a separator, rows run expand, sync, then refresh.
        Assert.Equal(new[] { "Stop automatic sync", "Enable background scanning", "Open sync activity log", "", "Projects 75%", "Report.pdf 40%", "Music 50%" }, tray.Texts("SyncRequests"));
        tray.Click("SyncControl", Commands.STOP_SYNC);
        tray.Click("RemoteScanControl", Commands.START_REMOTE_SCAN);
        tray.Click("SyncLog", Commands.OPEN_SYNC_ACTIVITY_LOG);
        // Clicking a row opens its cancel dialog and sends the row's requestId.
        Assert.Equal("e1", tray.Click("Projects", Commands.RENDER_CANCEL_EXPAND_DIALOG)["requestId"]);
        var sync = tray.Click("Report.pdf", Commands.RENDER_CANCEL_SYNC_DIALOG);
        // A sync cancel carries the request's id, its first item name and its multiple-items flag.
        Assert.Equal(new object[] { "s1", "Report.pdf", false }, new[] { sync["requestId"], sync["firstItemName"], sync["hasMultipleItems"] });
        Assert.Equal("o1", tray.Click("Music", Commands.RENDER_CANCEL_BACKGROUND_SYNC_DIALOG)["operationId"]);
      }
    }

    [Fact]
    public void BackupsShowTheRunningJobsAndTheirControls()
    {
      using (var tray = new Tray(s => s["backupJobs"] = new[]
      {
        new { name = "Laptop", jobId = "b1", percentComplete = "25", size = 1572864, processing = true },
        new { name = "Camera", jobId = "b2", percentComplete = "0", size = 0, processing = false },
      }))
      {
        tray.Open();
        // The count covers both jobs, though only one is processing.
        Assert.Equal("Running backup (2)", tray.Item("BackupStatus").Text);
        // 1572864 bytes / 1048576 = 1.5, so Laptop shows 1.5MB. Camera, at size 0 and "0" percent,
        // shows its name alone.
        Assert.Equal(new[] { "Laptop 1.5MB 25%", "Camera", "", "Cancel current backup", "Open backup activity log" }, tray.Texts("BackupStatus"));
        Assert.Equal(new[] { "Laptop 1.5MB 25%", "Camera", "", "Add new backup" }, tray.Texts("Backup"));
        // With a job processing, BackupAction stops the jobs.
        tray.Click("BackupAction", Commands.STOP_BACKUP_JOBS);
        tray.Click("BackupLog", Commands.OPEN_BACKUP_ACTIVITY_LOG);
        // Clicking a job row sends that job's id with the info dialog command.
        Assert.Equal("b1", tray.Click("Laptop", Commands.RENDER_BACKUP_INFO_DIALOG)["jobId"]);
        tray.Click("AddNewBackup", Commands.ADD_BACKUP);
      }
    }

    [Fact]
    public void WaitingNotAllowedAndTrashShowTheirItemsAndDialogs()
    {
      using (var tray = new Tray(s =>
      {
        s["waitingItems"] = new[] { new { name = "big.iso", folderPath = "/w/d" } };
        s["notAllowedItems"] = new[] { new { name = "con.txt" }, new { name = "aux.log" } };
        s["trashItems"] = new[] { new { description = "old.txt in Docs", name = "old.txt", folderPath = "/w/Docs" } };
      }))
      {
        tray.Open();
        // Each header shows its list's length in parentheses.
        Assert.Equal(new[] { "Waiting (1)", "Not Allowed (2)", "Trash bin (1)" }, new[] { "Waiting", "NotAllowed", "Trash" }.Select(n => tray.Item(n).Text));
        // Two trash actions and a separator come before a "Click to recover" label, which heads
        // the rows; each row shows its item's description.
        Assert.Equal(new[] { "Empty trash and sync all deletes", "Restore all trashed items", "", "Click to recover", "old.txt in Docs" }, tray.Texts("Trash"));
        var waiting = tray.Click("big.iso", Commands.RENDER_WAITING_ITEM_DIALOG);
        // The waiting dialog receives the whole item under waitingItem, not just its name.
        Assert.Equal("/w/d", ((System.Collections.Generic.Dictionary<string, object>) waiting["waitingItem"])["folderPath"]);
        var notAllowed = tray.Click("aux.log", Commands.RENDER_NOT_ALLOWED_ITEM_DIALOG);
        Assert.Equal("aux.log", ((System.Collections.Generic.Dictionary<string, object>) notAllowed["notAllowedItem"])["name"]);
        // A trash row is clicked by its name, but it sends its folderPath.
        Assert.Equal("/w/Docs", tray.Click("old.txt", Commands.RENDER_SYNC_DELETE_DIALOG)["folderPath"]);
        tray.Click("EmptyTrash", Commands.RENDER_EMPTY_TRASH_DIALOG);
        tray.Click("RestoreTrash", Commands.RENDER_RESTORE_TRASH_DIALOG);
      }
      // A reply without the three lists hides their submenus and builds the rest of the menu.
      using (var tray = new Tray(s => { s.Remove("waitingItems"); s.Remove("notAllowedItems"); s.Remove("trashItems"); }))
      {
        tray.Open();
        // Each missing list hides its own submenu without stopping the rest of the build.
        Assert.All(new[] { "Waiting", "NotAllowed", "Trash" }, n => Assert.False(tray.Item(n).Available));
        Assert.True(tray.Item("ProSync").Available);
      }
    }

    [Fact]
    public void EachSettingSendsTheChosenThreshold()
    {
      using (var tray = new Tray())
      {
        tray.Open();
        // Each click returns the threshold key of the chosen item.
        Assert.Equal("neverDownload", tray.Click("NeverDownloadPlaceholderThreshold", Commands.SET_PLACEHOLDER_THRESHOLD)["threshold"]);
        // Auto unsync goes through a dialog command in place of a direct SET command.
        Assert.Equal("week", tray.Click("AutoUnsyncThresholdWeek", Commands.RENDER_AUTO_UNSYNC_DIALOG)["threshold"]);
        Assert.Equal("limited", tray.Click("DownloadThrottlingThresholdLimited", Commands.SET_DOWNLOAD_THROTTLING_THRESHOLD)["threshold"]);
        Assert.Equal("unlimited", tray.Click("UploadThrottlingThresholdUnlimited", Commands.SET_UPLOAD_THROTTLING_THRESHOLD)["threshold"]);
        Assert.Equal("extraLarge", tray.Click("XLFileThresholdExtraLarge", Commands.SET_XL_FILE_THRESHOLD)["threshold"]);
        Assert.Equal("immediately", tray.Click("AutoTrashThresholdImmediate", Commands.SET_AUTO_TRASH_THRESHOLD)["threshold"]);
      }
    }

    [Fact]
    public void FolderAndAccountItemsSendTheirCommands()
    {
      using (var tray = new Tray(s =>
      {
        s["majorUpdateAvailable"] = true;
        // The second folder has no name, so its text holds an empty name between two spaces.
        s["proSyncFolders"] = new object[] { new { name = "Documents", path = "/home/Documents", status = "Active" }, new { path = "/media/music", status = "Active" } };
      }))
      {
        tray.Open();
        // A folder with a path and no name is still listed.
        Assert.Equal(new[] { "Open Documents folder", "Open  folder" }, tray.Texts("ProSync"));
        // The welderix folder item sends the folder's path.
        Assert.Equal("/w", tray.Click("OpenWelderixFolder", Commands.OPEN_WELDERIX_FOLDER)["path"]);
        tray.Click("MoveWelderixFolder", Commands.MOVE_WELDERIX_FOLDER);
        Assert.Equal("/home/Documents", tray.Click("OpenProSyncFolder", Commands.OPEN_PRO_SYNC_FOLDER)["path"]);
        // The account submenu lists the source type, the email, and then the deauthorize item.
        Assert.Equal(new[] { "welderix", "a@b.c", "Deauthorize" }, tray.Texts("AuthorizedUser"));
        var deauthorize = tray.Click("DeauthorizeUser", Commands.RENDER_DEAUTHORIZE_USER_DIALOG);
        // The deauthorize dialog carries both the email and the source type.
        Assert.Equal(new object[] { "a@b.c", "welderix" }, new[] { deauthorize["authorizedEmail"], deauthorize["authorizedAccountSourceType"] });
        tray.Click("UpgradeAccount", Commands.PURCHASE_PREMIUM);
        tray.Click("RefreshSubscriptions", Commands.REFRESH_POLICY);
        tray.Click("MajorUpdate", Commands.UPDATE_AND_RESTART);
      }
      // Without a session an activated install offers sign in, any other set up, never both.
      using (var tray = new Tray(s => s["hasSession"] = false))
      {
        tray.Open();
        // Without a session the folder, links and upgrade items are gone, but the account submenu
        // stays.
        Assert.False(tray.Has("SetupWelderix") || tray.Has("OpenWelderixFolder") || tray.Has("ManageLinks") || tray.Has("UpgradeAccount"));
        Assert.True(tray.Has("AuthorizedUser"));
        tray.Click("SignIn", Commands.LOGIN);
      }
      using (var tray = new Tray(s => { s["hasSession"] = false; s["isActivated"] = false; }))
      {
        tray.Open();
        // An install that is not activated offers neither sign in nor an account submenu.
        Assert.False(tray.Has("SignIn") || tray.Has("AuthorizedUser"));
        tray.Click("SetupWelderix", Commands.RENDER_SETUP_WELDERIX_UI);
      }
    }

    [Fact]
    public void HelpAndInfoItemsSendTheirCommands()
    {
      using (var tray = new Tray())
      {
        tray.Open();
        tray.Click("ManageLinks", Commands.MANAGE_LINKS);
        tray.Click("UsageGuide", Commands.OPEN_USAGE_GUIDE);
        tray.Click("ForumAnnouncements", Commands.FORUM_ANNOUNCEMENT);
        tray.Click("DetailedWelderixStatus", Commands.CREATE_DETAILED_WELDERIX_STATUS);
        tray.Click("SendDiagnostics", Commands.RENDER_SEND_DIAGNOSTICS_DIALOG);
      }
    }

    [Fact]
    public void AskWelderixComesFirstAndSendsChatWithAgent()
    {
      using (var tray = new Tray(s => s["oxygenMcpChatMenuEnabled"] = true))
      {
        // With the chat flag set, the chat item is placed first in the strip.
        Assert.Equal("Ask Welderix", tray.Open().Items[0].Text);
        tray.Click("ChatWithAgent", Commands.CHAT_WITH_AGENT);
      }
    }

    [Fact]
    public void DeveloperMenusShowTheDevListsOutsideProduction()
    {
      using (var tray = new Tray(s => s["isProd"] = false, new { moveTrackingPropertyList = new[] { "a -> b" }, appStatePropertyList = new[] { "state: running", "items: 2" } }))
      {
        tray.Open();
        Assert.Equal(new[] { "a -> b" }, tray.Texts("MoveTracking"));
        Assert.Equal(new[] { "state: running", "items: 2" }, tray.Texts("FullAppState"));
        // This dev reply has no configurationPropertyList, so the config submenu is hidden.
        Assert.False(tray.Item("AppStateConfig").Available);
        tray.Click("SyncPreferences", Commands.RENDER_BG_SYNC_PREFERENCES);
      }
    }
  }
}
