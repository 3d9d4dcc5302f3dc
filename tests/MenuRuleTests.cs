/*
 * Checks the menu's limits and text rules. Each test starts a Tray, changes its base status
 * through the lambda passed in, opens the menu, and reads item texts and the Enabled and Available
 * flags by item name. Each status is shaped to hit one rule at a time: the row cap, ampersand
 * escaping, threshold marking, and which items exist inside and outside production.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace welderix.Tests
{
  /// <summary>
  /// The rules that the menu jobs rest on.
  /// </summary>
  public class MenuRuleTests
  {
    /// <summary>
    /// Builds count entries from item, passing each index from 0 to count - 1.
    /// </summary>
    static object[] Many(int count, System.Func<int, object> item)
    {
      return Enumerable.Range(0, count).Select(item).ToArray();
    }

    [Fact]
    public void ListsStopAt199RowsAndTheHeadersCountEveryEntry()
    {
      // Each list gets 250 entries. Waiting has 250 items of its own, while the sync list gets 150
      // expand requests and 100 sync requests.
      using (var tray = new Tray(s =>
      {
        s["waitingItems"] = Many(250, i => new { name = "w" + i, folderPath = "/w" });
        s["expandRequests"] = Many(150, i => new { name = "e" + i, percentComplete = 1, requestId = "e" + i });
        s["syncRequests"] = Many(100, i => new { firstItemName = "s" + i, hasMultipleItems = false, percentComplete = 1, requestId = "s" + i });
      }))
      {
        tray.Open();
        var waiting = tray.Texts("Waiting");
        // 199 item rows plus a closing "..." row make 200.
        Assert.Equal(200, waiting.Length);
        Assert.Equal("...", waiting.Last());
        // The header still counts all 250 entries, and adds a trailing plus.
        Assert.Equal("Waiting (250+)", tray.Item("Waiting").Text);
        // Four control rows come before the sync rows.
        var sync = tray.Texts("SyncRequests");
        // The 150 expand rows come first, so only 49 sync rows, s0 to s48, fit within the 199.
        Assert.Equal(4 + 200, sync.Length);
        // After the four control rows, index 202 is entry 198, which is sync row s48; index 203 is
        // the "..." row.
        Assert.Equal(new[] { "s48 1%", "..." }, sync.Skip(202));
        // 150 + 100 = 250, counted in full with no plus.
        Assert.Equal("Syncing changes (250)", tray.Item("SyncRequests").Text);
      }
    }

    /// <summary>
    /// In Windows Forms a single &amp; in a menu text marks a mnemonic, so each one must appear as
    /// &amp;&amp; to be shown.
    /// </summary>
    [Fact]
    public void AmpersandsAreDoubledAndA0PercentRowShowsTheNameAlone()
    {
      using (var tray = new Tray(s =>
      {
        s["waitingItems"] = new[] { new { name = "Tom & Jerry", folderPath = "/w" } };
        s["expandRequests"] = new[] { new { name = "R&D plans", percentComplete = 0, requestId = "e1" } };
        s["syncRequests"] = new[]
        {
          new { firstItemName = "Q&A.pdf", hasMultipleItems = false, percentComplete = 40, requestId = "s1" },
          new { firstItemName = "a.txt", hasMultipleItems = true, percentComplete = 0, requestId = "s2" },
        };
        s["refreshChildOperations"] = new[] { new { name = "Tom & Jerry", percentComplete = 0, operationId = "o1" } };
        s["backupJobs"] = new[] { new { name = "B&W photos", jobId = "b1", percentComplete = "0", size = 0, processing = true } };
      }))
      {
        tray.Open();
        Assert.Equal(new[] { "Tom && Jerry" }, tray.Texts("Waiting"));
        // An expand row at 0 percent shows its name with no percent. A sync request with multiple
        // items shows "Multiple items" in place of its first name. Rows run expand, then sync,
        // then refresh operations.
        Assert.Equal(new[] { "R&&D plans", "Q&&A.pdf 40%", "Multiple items", "Tom && Jerry" }, tray.Texts("SyncRequests").Skip(4));
        Assert.Equal("B&&W photos", tray.Texts("BackupStatus")[0]);
        Assert.Equal("B&&W photos", tray.Texts("Backup")[0]);
      }
    }

    [Fact]
    public void AStoppedSyncSaysSoAndOffersToStart()
    {
      using (var tray = new Tray(s => s["syncEnabled"] = false))
      {
        tray.Open();
        Assert.Equal("Automatic sync stopped", tray.Item("SyncRequests").Text);
        // While sync is stopped the header carries no image.
        Assert.Null(tray.Item("SyncRequests").Image);
        tray.Click("SyncControl", Commands.START_SYNC);
      }
    }

    [Fact]
    public void TheCurrentThresholdIsDisabledAndCustomIsShownDisabled()
    {
      // Only the two settings that have a Custom item are set to "custom"; the others keep their
      // base status values.
      using (var tray = new Tray(s => { s["autoUnsyncThreshold"] = "custom"; s["autoTrashThreshold"] = "custom"; }))
      {
        tray.Open();
        // The current choice of each setting is disabled and ends with "(current)", which may
        // follow the text with no space, as in the minute item.
        foreach (var name in new[] { "SmallDownloadPlaceholderThreshold", "DownloadThrottlingThresholdNormal", "UploadThrottlingThresholdLimited", "XLFileThresholdLarge", "AutoUnsyncThresholdCustom", "AutoTrashThresholdCustom" })
        {
          Assert.False(tray.Item(name).Enabled, name);
          Assert.EndsWith("(current)", tray.Item(name).Text);
        }
        Assert.True(tray.Item("MediumDownloadPlaceholderThreshold").Enabled);
        Assert.Equal("100 MB", tray.Item("MediumDownloadPlaceholderThreshold").Text);
      }
    }

    [Fact]
    public void TestOptionsAndDevMenusAppearOnlyOutsideProduction()
    {
      using (var tray = new Tray())
      {
        tray.Open();
        // The base status is production, so the test-only thresholds, the developer items and the
        // dev status request are all absent.
        Assert.False(tray.Has("AutoUnsyncThresholdMinute") || tray.Has("XLFileThresholdExtraSmall") || tray.Has("FullAppState") || tray.Has("SyncPreferences"));
        Assert.Equal(0, tray.Agent.Count(Commands.GET_DEV_SYSTEM_STATUS_ITEMS));
      }
      // Without a dev reply the dev menus are there but stay hidden.
      using (var tray = new Tray(s => { s["isProd"] = false; s["autoUnsyncThreshold"] = "minute"; }))
      {
        tray.Open();
        Assert.Equal("After 1 minute (checked every 4 hours)(current)", tray.Item("AutoUnsyncThresholdMinute").Text);
        Assert.Equal("extraSmall", tray.Click("XLFileThresholdExtraSmall", Commands.SET_XL_FILE_THRESHOLD)["threshold"]);
        // The item exists, but it is not Available because this tray got no dev reply.
        Assert.False(tray.Item("FullAppState").Available);
      }
    }

    [Fact]
    public void APremiumSubscriptionReplacesTheUpgradeItems()
    {
      using (var tray = new Tray(s => s["validPremiumSubscription"] = true))
      {
        tray.Open();
        // The premium item is shown but disabled, and both upgrade items are left out.
        Assert.False(tray.Item("PremiumAccount").Enabled);
        Assert.False(tray.Has("UpgradeAccount") || tray.Has("RefreshSubscriptions"));
      }
    }

    [Fact]
    public void FoldersShowTheirStatusAndMoveOnlyWhileActive()
    {
      using (var tray = new Tray(s =>
      {
        // Statuses map to bracketed words: Missing to [missing], Invalid to [invalid], and an
        // empty status to [initializing].
        s["welderixFolder"] = new { name = "welderix", path = "/w", status = "Missing" };
        s["proSyncFolders"] = new[] { new { name = "A", path = "/a", status = "" }, new { name = "B", path = "/b", status = "Invalid" } };
      }))
      {
        tray.Open();
        Assert.Equal("Open welderix folder [missing]", tray.Item("OpenWelderixFolder").Text);
        Assert.False(tray.Has("MoveWelderixFolder"));
        Assert.Equal(new[] { "Open A folder [initializing]", "Open B folder [invalid]" }, tray.Texts("ProSync"));
      }
      using (var tray = new Tray())
      {
        tray.Open();
        Assert.Equal(new[] { "No sync folders registered" }, tray.Texts("ProSync"));
      }
    }

    [Fact]
    public void IdleBackupsShowTheLastRunAndNoJobsShowsNoStatus()
    {
      using (var tray = new Tray(s => s["backupJobs"] = new[] { new { name = "Laptop", jobId = "b1", percentComplete = "0", size = 1048576, processing = false } }))
      {
        tray.Open();
        // With no job processing, the header gives the time to the next run in place of a running
        // count.
        Assert.Equal("Next backup in 1 hour", tray.Item("BackupStatus").Text);
        // While idle the submenu lists no job rows: a last-run line, a separator, then the run and
        // log items.
        Assert.Equal(new[] { "Backup has not run yet", "", "Run backup now", "Open backup activity log" }, tray.Texts("BackupStatus"));
        tray.Click("BackupAction", Commands.START_BACKUP_JOBS);
        tray.Agent.Status["lastBackupTime"] = "09:00";
        tray.Open();
        Assert.Equal("Last backup was at 09:00", tray.Texts("BackupStatus")[0]);
      }
      using (var tray = new Tray())
      {
        tray.Open();
        // With no jobs the status submenu is hidden, and the Backup submenu offers only to add
        // one.
        Assert.False(tray.Item("BackupStatus").Available);
        Assert.Equal(new[] { "No backups registered", "", "Add new backup" }, tray.Texts("Backup"));
      }
    }

    [Fact]
    public void SeparatorsShowOnlyWithSomethingToSeparate()
    {
      using (var tray = new Tray(s => s["trashItems"] = new[] { new { description = "d", name = "n", folderPath = "/f" } }))
      {
        tray.Open();
        // Reads the Available flag of the item just after Trash, on the UI thread where the
        // strip's items live.
        System.Func<bool> shown = () => tray.OnUI(() =>
        {
          var items = tray.NotifyIcon.ContextMenuStrip.Items;
          return items[items.IndexOfKey("Trash") + 1].Available;
        });
        Assert.True(shown());
        // The open menu hides it again once the lists are empty.
        tray.Agent.Status = Tray.BaseStatus();
        // Status keeps being polled while the menu is open, so the separator disappears once the
        // lists come back empty.
        Assert.True(Tray.Eventually(() => !shown()));
        tray.OnUI(() => { tray.NotifyIcon.ContextMenuStrip.Close(); return 0; });
        tray.Open();
        // A menu built afresh from the empty status starts with the separator hidden.
        Assert.False(shown());
      }
    }
  }
}
