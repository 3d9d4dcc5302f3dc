/*
 * Drives a Windows tray icon whose picture and right-click menu show status polled from the app
 * service. The constructor creates the icon and starts a timer that runs every 2000 ms. Each tick
 * asks for an icon identifier and either sets a static image or starts a 125 ms spinner timer.
 * While the menu is open, the tick also pulls fresh status and patches the open menu through the
 * UI task factory. A click rebuilds the whole menu from one status query: submenus are placed
 * first as hidden placeholders and filled afterwards. Menu actions are sent to the service as
 * commands from thread-pool threads, and three locks keep timer ticks, menu rebuilds and animation
 * ticks from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Timer = System.Threading.Timer;

namespace welderix
{
    /// <summary>
    /// Owns one NotifyIcon, two System.Threading timers, and the submenu fields of whichever strip
    /// was built last. The submenu fields are reassigned on every rebuild, so the refresh code
    /// always edits the strip currently attached to the icon. A Refresh... method must not run
    /// before its matching Add... method has created the submenu, or it finds a null field.
    /// StopNotifyIconRefresher halts both timers and RemoveIcon hides and disposes the icon;
    /// neither is called from inside this class.
    /// </summary>
    class welderixNotifyIcon
    {

    /// <summary>
    /// Win32 import used only by the chat item's click handler. It grants other processes the right
    /// to bring a window to the foreground after the user's click. With ASFW_ANY the right goes to
    /// every process rather than to one process id.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);
    /// <summary>
    /// Win32 value meaning "any process" for AllowSetForegroundWindow.
    /// </summary>
    private const int ASFW_ANY = -1;
    /// <summary>
    /// Cap on rows listed in each dynamic submenu. Each list loop checks its row counter before
    /// handling the next entry. Once 199 rows exist, the next entry of any kind, even one that
    /// would have been skipped for missing fields, adds a disabled "..." row and ends the loop. In
    /// the syncing submenu one counter is shared by all three lists, so 199 is the total for that
    /// submenu, not a per-list limit.
    /// </summary>
    private static int MAX_ITEMS_TO_DISPLAY = 199;
    /// <summary>
    /// Period of the refresh timer. SetNotifyIconContextMenu reuses it as the period when it
    /// restarts that timer on each click.
    /// </summary>
    private static int TRAY_REFRESH_INTERVAL = 2000;  // in milliseconds

    /// <summary>
    /// Command channel for every status query and every user action. Status polls pass false as the
    /// third argument and action commands pass true. All of them block the calling thread, which is
    /// why clicks hand them to the thread pool.
    /// </summary>
    private AppService odriveappService;
    /// <summary>
    /// Factory supplied by the caller. Every icon change made from a timer callback and every patch
    /// of the open menu is started through it, because timer callbacks run on pool threads.
    /// </summary>
    private TaskFactory uiTaskFactory;
    private NotifyIcon notifyIcon;
    /// <summary>
    /// NotifyIcon's non-public ShowContextMenu method, found once by reflection. It is null when no
    /// such method exists, and ContextMenuWillOpen then takes its fallback branch.
    /// </summary>
    private MethodInfo showContextMenuMethodInfo;
    /// <summary>
    /// True when the OS reports major version 10. It selects the white rather than the black
    /// signed-in icon, both in RefreshIcon and when the spinner stops.
    /// </summary>
    private bool isWindows10;
    /// <summary>
    /// Fires RefreshNotifyIcon on a pool thread. Set to null by StopNotifyIconRefresher.
    /// </summary>
    private Timer notifyIconRefreshTimer;
    /// <summary>
    /// Non-null while the spinner runs. RefreshIcon uses it to decide whether to set a static icon
    /// itself or leave that to the next animation tick. RunAnimation and StopNotifyIconRefresher
    /// set it back to null when they stop the spinner.
    /// </summary>
    private Timer animationTimer;
    /// <summary>
    /// Set true when a click builds the menu and false in ContextMenuDidClose, both while holding
    /// mainMenuLock. Timer ticks patch the menu only while it is true.
    /// </summary>
    private bool notifyIconIsOpen;
    /// <summary>
    /// Spinner frame counter. It is 1 to 16 when a frame is drawn and is reset to 1 once it reaches
    /// 17.
    /// </summary>
    private int animationIconNum;
    /// <summary>
    /// Last recognised identifier from the service, null until the first one arrives. RefreshIcon
    /// compares new identifiers against it so it acts only on changes. RunAnimation reads it on
    /// every tick to choose the spinner colour or to stop.
    /// </summary>
    private string currentNotifyIconIconIdentifier;
    /// <summary>
    /// Guards notifyIconIsOpen and the attached strip. ContextMenuWillOpen and ContextMenuDidClose
    /// take it with lock. The timer's UI patch takes it with TryEnter, so it skips its round
    /// instead of waiting while a rebuild holds the lock.
    /// </summary>
    private object mainMenuLock;
    /// <summary>
    /// Taken with TryEnter on each refresh tick. A tick that arrives while the previous one is
    /// still waiting on the service or on the UI is dropped, not queued behind it.
    /// </summary>
    private object notifyIconRefreshLock;
    /// <summary>
    /// Shared by RunAnimation and StopNotifyIconRefresher, so the animation timer is not stopped
    /// and set to null by both at the same moment.
    /// </summary>
    private object runAnimationLock;
    /// <summary>
    /// Identifiers returned for GET_SYSTEM_STATUS_ICON_IDENTIFIER. Signed-in and signed-out map to
    /// static icons, syncing to the pink spinner and backing-up to the black spinner. Any other
    /// non-empty value changes nothing and is not recorded.
    /// </summary>
    private static string NOTIFY_ICON_IDENTIFIER_SIGNED_IN = "signedIn";
    private static string NOTIFY_ICON_IDENTIFIER_SIGNED_OUT = "signedOut";
    private static string NOTIFY_ICON_IDENTIFIER_SYNCING = "syncing";
    private static string NOTIFY_ICON_IDENTIFIER_BACKING_UP = "backingUp";
    /// <summary>
    /// Drawn once when the type is initialised and reused by every menu rebuild, instead of being
    /// drawn again on each click.
    /// </summary>
    private static readonly Bitmap CHAT_AGENT_MENU_ICON = CreateChatAgentMenuIcon();

    /// <summary>
    /// Submenus of the most recently built strip. Each Add... method creates one, hidden, at a
    /// fixed position in the menu. The matching Refresh... method later clears its dropdown, fills
    /// it again and sets Visible.
    /// </summary>
    private ToolStripMenuItem syncingSubMenu;
    private ToolStripMenuItem backupStatusSubMenu;
    private ToolStripMenuItem waitingSubMenu;
    private ToolStripMenuItem notAllowedSubMenu;
    private ToolStripMenuItem trashSubMenu;
    private ToolStripMenuItem placeholderThresholdSubMenu;
    private ToolStripMenuItem autoUnsyncThresholdSubMenu;
    private ToolStripMenuItem throttlingThresholdSubMenu;
    private ToolStripMenuItem xlFileThresholdSubMenu;
    private ToolStripMenuItem autoTrashThresholdSubMenu;
    private ToolStripMenuItem proSyncSubMenu;
    private ToolStripMenuItem backupJobsSubMenu;
    private ToolStripMenuItem authorizedUserSubMenu;
    // Dev stuff
    private ToolStripMenuItem appStateConfigurationSubMenu;
    private ToolStripMenuItem appStateMacPackageFoldersSubMenu;
    private ToolStripMenuItem appStateMoveTrackingItemsSubMenu;
    private ToolStripMenuItem appStateActiveItemsMenuSubMenu;
    private ToolStripMenuItem appStateNotAllowedItemsSubMenu;
    private ToolStripMenuItem appStateWaitingItemsSubMenu;
    private ToolStripMenuItem appStateUploadsSubMenu;
    private ToolStripMenuItem appStateDownloadsSubMenu;
    private ToolStripMenuItem appStateRefreshJobsSubMenu;
    private ToolStripMenuItem appStateCompletedRefreshJobsSubMenu;
    private ToolStripMenuItem appStateRefreshChildOperationsSubMenu;
    private ToolStripMenuItem appStateProSyncFoldersSubMenu;
    private ToolStripMenuItem appStateSyncRequestsSubMenu;
    private ToolStripMenuItem appStateExpandRequestsSubMenu;
    private ToolStripMenuItem appStateUnsyncRequestsSubMenu;
    private ToolStripMenuItem appStateEncryptionEntriesSubMenu;
    private ToolStripMenuItem appStateEncryptionJobsSubMenu;
    private ToolStripMenuItem appStateLightedFoldersSubMenu;
    private ToolStripMenuItem appStateGetBadgeRequestsSubMenu;
    private ToolStripMenuItem appStateRefreshBadgeRequestsSubMenu;
    /// <summary>
    /// Catch-all developer submenu, filled from the appStatePropertyList key. It is the last of the
    /// developer submenus.
    /// </summary>
    private ToolStripMenuItem appStateSubMenu;

    /// <summary>
    /// Both separators are added hidden so they keep their place in the menu. The first is shown
    /// for a signed-in, activated account. The second is shown only when waiting, not-allowed and
    /// trash items together number more than zero.
    /// </summary>
    private ToolStripSeparator syncAndBackupStatusSeparator;
    private ToolStripSeparator waitingNotAllowedTrashSeparator;

    /// <summary>
    /// Folder status strings from the service. Active is the only status that offers the Move item.
    /// Missing and Invalid add a bracketed suffix to the Open item, and an empty or missing status
    /// adds "[initializing]". Any other value, Active included, adds no suffix.
    /// </summary>
    private static string MOUNT_STATUS_ACTIVE = "Active";
    private static string MOUNT_STATUS_MISSING = "Missing";
    private static string MOUNT_STATUS_INVALID = "Invalid";

    /// <summary>
    /// Wire values for the auto-download threshold, each with a plain label and a "(current)"
    /// label. The refresh method compares the service's value with these using ordinal string
    /// equality, so case must match exactly.
    /// </summary>
    private static string PLACEHOLDER_THRESHOLD_NEVER_DOWNLOAD = "neverDownload";
    private static string PLACEHOLDER_THRESHOLD_SMALL = "small";
    private static string PLACEHOLDER_THRESHOLD_MEDIUM = "medium";
    private static string PLACEHOLDER_THRESHOLD_LARGE = "large";
    private static string PLACEHOLDER_THRESHOLD_ALWAYS_DOWNLOAD = "alwaysDownload";
    private static string PLACEHOLDER_THRESHOLD_STRING_NEVER_DOWNLOAD = "Never download";
    private static string PLACEHOLDER_THRESHOLD_STRING_NEVER_DOWNLOAD_CURRENT = "Never download (current)";
    private static string PLACEHOLDER_THRESHOLD_STRING_SMALL= "10 MB";
    private static string PLACEHOLDER_THRESHOLD_STRING_SMALL_CURRENT = "10 MB (current)";
    private static string PLACEHOLDER_THRESHOLD_STRING_MEDIUM= "100 MB";
    private static string PLACEHOLDER_THRESHOLD_STRING_MEDIUM_CURRENT = "100 MB (current)";
    private static string PLACEHOLDER_THRESHOLD_STRING_LARGE= "500 MB";
    private static string PLACEHOLDER_THRESHOLD_STRING_LARGE_CURRENT = "500 MB (current)";
    private static string PLACEHOLDER_THRESHOLD_STRING_ALWAYS_DOWNLOAD = "Always download";
    private static string PLACEHOLDER_THRESHOLD_STRING_ALWAYS_DOWNLOAD_CURRENT = "Always download (current)";

    /// <summary>
    /// Auto-empty-trash values and labels. "custom" has no clickable entry; it is listed, disabled,
    /// only when it is already the current setting.
    /// </summary>
    private static string AUTO_TRASH_THRESHOLD_NEVER = "never";
    private static string AUTO_TRASH_THRESHOLD_IMMEDIATE = "immediately";
    private static string AUTO_TRASH_THRESHOLD_FIFTEEN_MINS = "fifteenMinutes";
    private static string AUTO_TRASH_THRESHOLD_HOUR = "hour";
    private static string AUTO_TRASH_THRESHOLD_DAY = "day";
    private static string AUTO_TRASH_THRESHOLD_CUSTOM = "custom";
    private static string AUTO_TRASH_THRESHOLD_STRING_NEVER = "Never";
    private static string AUTO_TRASH_THRESHOLD_STRING_NEVER_CURRENT = "Never (current)";
    private static string AUTO_TRASH_THRESHOLD_STRING_IMMEDIATE = "Immediately";
    private static string AUTO_TRASH_THRESHOLD_STRING_IMMEDIATE_CURRENT = "Immediately (current)";
    private static string AUTO_TRASH_THRESHOLD_STRING_FIFTEEN_MINS = "After 15 mins";
    private static string AUTO_TRASH_THRESHOLD_STRING_FIFTEEN_MINS_CURRENT = "After 15 mins (current)";
    private static string AUTO_TRASH_THRESHOLD_STRING_HOUR = "After 1 hour";
    private static string AUTO_TRASH_THRESHOLD_STRING_HOUR_CURRENT = "After 1 hour (current)";
    private static string AUTO_TRASH_THRESHOLD_STRING_DAY = "After 1 day";
    private static string AUTO_TRASH_THRESHOLD_STRING_DAY_CURRENT = "After 1 day (current)";
    private static string AUTO_TRASH_THRESHOLD_STRING_CUSTOM = "Custom";
    private static string AUTO_TRASH_THRESHOLD_STRING_CUSTOM_CURRENT = "Custom (current)";

    /// <summary>
    /// Auto-unsync values and labels. "minute" is offered only outside production, and "custom"
    /// appears, disabled, only when it is current. Some spellings match the auto-trash set
    /// ("never", "day", "custom"), but each menu compares only with its own constants.
    /// </summary>
    private static string AUTO_UNSYNC_THRESHOLD_NEVER = "never";
    private static string AUTO_UNSYNC_THRESHOLD_MINUTE = "minute";
    private static string AUTO_UNSYNC_THRESHOLD_DAY = "day";
    private static string AUTO_UNSYNC_THRESHOLD_WEEK = "week";
    private static string AUTO_UNSYNC_THRESHOLD_MONTH = "month";
    private static string AUTO_UNSYNC_THRESHOLD_CUSTOM = "custom";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_NEVER = "Never";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_NEVER_CURRENT = "Never (current)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_MINUTE = "After 1 minute (checked every 4 hours)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_MINUTE_CURRENT = "After 1 minute (checked every 4 hours)(current)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_DAY = "After 1 day";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_DAY_CURRENT = "After 1 day (current)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_WEEK = "After 1 week";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_WEEK_CURRENT = "After 1 week (current)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_MONTH = "After 1 month";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_MONTH_CURRENT = "After 1 month (current)";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_CUSTOM = "Custom";
    private static string AUTO_UNSYNC_THRESHOLD_STRING_CUSTOM_CURRENT = "Custom (current)";

    /// <summary>
    /// Download throttling values. The upload set below uses the same three strings, but the two
    /// settings are compared and sent as separate commands.
    /// </summary>
    private static string DOWNLOAD_THROTTLING_THRESHOLD_UNLIMITED = "unlimited";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_NORMAL = "normal";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_LIMITED = "limited";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED = "Unlimited";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED_CURRENT = "Unlimited (current)";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_NORMAL = "Normal";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_NORMAL_CURRENT = "Normal (current)";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_LIMITED = "Limited";
    private static string DOWNLOAD_THROTTLING_THRESHOLD_STRING_LIMITED_CURRENT = "Limited (current)";

    private static string UPLOAD_THROTTLING_THRESHOLD_UNLIMITED = "unlimited";
    private static string UPLOAD_THROTTLING_THRESHOLD_NORMAL = "normal";
    private static string UPLOAD_THROTTLING_THRESHOLD_LIMITED = "limited";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED = "Unlimited";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED_CURRENT = "Unlimited (current)";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_NORMAL = "Normal";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_NORMAL_CURRENT = "Normal (current)";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_LIMITED = "Limited";
    private static string UPLOAD_THROTTLING_THRESHOLD_STRING_LIMITED_CURRENT = "Limited (current)";

    /// <summary>
    /// Thresholds for splitting large files. "extraSmall", labelled 1 MB, is offered only outside
    /// production.
    /// </summary>
    private static string XL_FILE_THRESHOLD_NEVER = "never";
    private static string XL_FILE_THRESHOLD_EXTRA_SMALL = "extraSmall";
    private static string XL_FILE_THRESHOLD_SMALL = "small";
    private static string XL_FILE_THRESHOLD_MEDIUM = "medium";
    private static string XL_FILE_THRESHOLD_LARGE = "large";
    private static string XL_FILE_THRESHOLD_EXTRA_LARGE = "extraLarge";
    private static string XL_FILE_THRESHOLD_STRING_NEVER = "Never";
    private static string XL_FILE_THRESHOLD_STRING_NEVER_CURRENT = "Never (current)";
    private static string XL_FILE_THRESHOLD_STRING_EXTRA_SMALL = "1 MB";
    private static string XL_FILE_THRESHOLD_STRING_EXTRA_SMALL_CURRENT = "1 MB (current)";
    private static string XL_FILE_THRESHOLD_STRING_SMALL = "100 MB";
    private static string XL_FILE_THRESHOLD_STRING_SMALL_CURRENT = "100 MB (current)";
    private static string XL_FILE_THRESHOLD_STRING_MEDIUM = "500 MB";
    private static string XL_FILE_THRESHOLD_STRING_MEDIUM_CURRENT = "500MB (current)";
    private static string XL_FILE_THRESHOLD_STRING_LARGE = "1 GB";
    private static string XL_FILE_THRESHOLD_STRING_LARGE_CURRENT = "1 GB (current)";
    private static string XL_FILE_THRESHOLD_STRING_EXTRA_LARGE = "2 GB";
    private static string XL_FILE_THRESHOLD_STRING_EXTRA_LARGE_CURRENT = "2 GB (current)";

    /// <summary>
    /// The order matters here. The locks and the icon must exist before the timer is created,
    /// because a due time of 0 makes the first RefreshNotifyIcon tick run at once on a pool thread,
    /// and that tick reads notifyIcon and the lock fields.
    /// </summary>
    public welderixNotifyIcon(AppService odriveappService, TaskFactory uiTaskFactory)
    {
      // Looked up by name with non-public instance binding flags. GetMethod returns null rather
      // than throwing when nothing matches.
      showContextMenuMethodInfo = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);

      this.odriveappService = odriveappService;
      this.uiTaskFactory = uiTaskFactory;
      // The major version is compared with 10 exactly. A report of any other major version, such
      // as 6, gives false and the black signed-in icon.
      isWindows10 = (Environment.OSVersion.Version.Major == 10);
      notifyIconIsOpen = false;
      currentNotifyIconIconIdentifier = null;
      mainMenuLock = new Object();
      notifyIconRefreshLock = new Object();
      runAnimationLock = new Object();
      SetupNotifyIcon();
      // First tick runs immediately, then one every 2000 ms.
      notifyIconRefreshTimer = new Timer(RefreshNotifyIcon, null, 0, TRAY_REFRESH_INTERVAL);
    }

    /// <summary>
    /// Halts the refresh timer, then the animation timer. Change(Infinite, Infinite) only suspends
    /// future callbacks; a tick already running still finishes. The animation timer is stopped
    /// inside runAnimationLock, which a running RunAnimation tick also holds, so the two never stop
    /// it at the same time. A second call does nothing, because both fields are checked for null
    /// first.
    /// </summary>
    public void StopNotifyIconRefresher() 
    {
      if (notifyIconRefreshTimer != null)
      {
        notifyIconRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
        notifyIconRefreshTimer = null;
      }
      lock (runAnimationLock)
      {
        if(animationTimer != null) 
        {
          animationTimer.Change(Timeout.Infinite, Timeout.Infinite);
          animationTimer = null;
        }
      }
    }

    /// <summary>
    /// Visible is set to false before Dispose so that the tray entry is removed before the
    /// component is released.
    /// </summary>
    public void RemoveIcon() 
    {
      if (notifyIcon != null)
      {
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
      }
    }

    /// <summary>
    /// Shows an info balloon with a 5000 ms timeout. Does nothing when notifyIcon is null.
    /// </summary>
    public void DeliverUserNotification(string title, string message) 
    {
      if (notifyIcon != null)
      {
        notifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.Info);
      }
    }

    /// <summary>
    /// Starts with the grey icon, which is also the signed-out image, until RefreshIcon receives an
    /// identifier. Only Click is wired. The menu is built on each click, so no ContextMenuStrip is
    /// attached before the first click.
    /// </summary>
    private void SetupNotifyIcon() 
    {
      notifyIcon = new NotifyIcon();
      notifyIcon.Text = "welderix";
      notifyIcon.Icon = Properties.Resources.odrivegrey;

      notifyIcon.Click += ContextMenuWillOpen;

      notifyIcon.Visible = true;
    }

    /// <summary>
    /// Builds a fresh strip on every click and then shows it. The open flag is set and the strip is
    /// built inside mainMenuLock, so a concurrent timer patch, which uses TryEnter on the same
    /// lock, skips instead of editing a half-built menu. The strip is shown only after the lock is
    /// released.
    /// </summary>
    private void ContextMenuWillOpen (object sender, EventArgs e) 
    {
      lock (mainMenuLock)
      {
        notifyIconIsOpen = true;
      
        // The status query inside runs on this click's thread, so the menu appears only after the
        // service has answered.
        SetNotifyIconContextMenu();
      }

      if (showContextMenuMethodInfo != null)
      {
        // Calls the private method with no arguments on this icon. It shows the strip that
        // SetNotifyIconContextMenu has just attached.
        showContextMenuMethodInfo.Invoke(notifyIcon, null);
      }
      else
      {
        // Mono's NotifyIcon has no ShowContextMenu; the strip is shown at the pointer instead.
        notifyIcon.ContextMenuStrip.Show(Cursor.Position);
      }
    }

    /// <summary>
    /// Signature of the close callback. ContextMenuDidClose matches it and is passed to each new
    /// strip's constructor.
    /// </summary>
    public  delegate  void  ContextMenuDidCloseDelegate();

    /// <summary>
    /// Clears the open flag and detaches the strip while holding mainMenuLock. A timer patch that
    /// runs after this sees notifyIconIsOpen false and does nothing, and the next click builds a
    /// new strip.
    /// </summary>
    private void ContextMenuDidClose () 
    {
      lock (mainMenuLock)
      {
        notifyIconIsOpen = false;
        notifyIcon.ContextMenuStrip = null;
      }
    }

    /// <summary>
    /// Builds the whole menu from one GET_SYSTEM_STATUS_ITEMS response, plus a
    /// GET_DEV_SYSTEM_STATUS_ITEMS response outside production. Items are first added in a fixed
    /// order, with the status and settings submenus as hidden placeholders. The Refresh... methods
    /// then fill them, but only for a signed-in, activated account. If the status call returns
    /// null, an empty strip is still attached.
    /// </summary>
    private void SetNotifyIconContextMenu()
    {
      if (notifyIcon != null)
      {
        // Restarts the refresh timer: a due time of 0 fires a tick at once and the 2000 ms period
        // counts from now. notifyIconIsOpen is already true, so ticks from here on also patch the
        // open menu.
        notifyIconRefreshTimer.Change(0, TRAY_REFRESH_INTERVAL);
        // The strip is constructed with ContextMenuDidClose, and its layout stays suspended until
        // every item has been added.
        var notifyIconContextMenuStrip = new welderixNotifyIconContextMenuStrip(ContextMenuDidClose);
        notifyIconContextMenuStrip.Name = "welderix";
        // Image scaling of 20x20 matches the size of the chat icon drawn by
        // CreateChatAgentMenuIcon.
        notifyIconContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
        notifyIconContextMenuStrip.Size = new System.Drawing.Size(153, 70);
        notifyIconContextMenuStrip.SuspendLayout();

        // Blocking status query. It runs on the clicking thread and passes no parameters.
        Dictionary<string, object> systemStatusResponseDict = odriveappService.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ITEMS, null, false);
        if (systemStatusResponseDict != null)
        {
          // Boolean fields are unboxed directly, so the response must contain every one of these
          // boolean keys. GetObjectForKey returns null for a missing key, and unboxing null
          // throws. String, dictionary and list fields may be missing and then come back null.
          var isProd = (bool) GetObjectForKey(systemStatusResponseDict, "isProd");
          Dictionary<string, object> devResponseDict = null;
          if (!isProd)
          {
            // Developer status is fetched only outside production. It may be null, which
            // RefreshAppStateMenu accepts because every lookup in a null dictionary returns null.
            devResponseDict = odriveappService.SendCommandWithParameters(Commands.GET_DEV_SYSTEM_STATUS_ITEMS, null, false);
          }
          var isActivated = (bool) GetObjectForKey(systemStatusResponseDict, "isActivated");
          var hasSession = (bool) GetObjectForKey(systemStatusResponseDict, "hasSession");
          var syncEnabled = (bool) GetObjectForKey(systemStatusResponseDict, "syncEnabled");
          var remoteScanEnabled = (bool) GetObjectForKey(systemStatusResponseDict, "remoteScanEnabled");
          var majorUpdateAvailable = (bool) GetObjectForKey(systemStatusResponseDict, "majorUpdateAvailable");
          var validPremiumSubscription = (bool) GetObjectForKey(systemStatusResponseDict, "validPremiumSubscription");
          var timeTillNextBackup = (string) GetObjectForKey(systemStatusResponseDict, "timeTillNextBackup");
          var lastBackupTime = (string) GetObjectForKey(systemStatusResponseDict, "lastBackupTime");
          var authorizedEmail = (string) GetObjectForKey(systemStatusResponseDict, "authorizedEmail");
          var authorizedAccountSourceType = (string) GetObjectForKey(systemStatusResponseDict, "authorizedAccountSourceType");
          var placeholderThreshold = (string) GetObjectForKey(systemStatusResponseDict, "placeholderThreshold");
          var autoUnsyncThreshold = (string) GetObjectForKey(systemStatusResponseDict, "autoUnsyncThreshold");
          var xlFileThreshold = (string) GetObjectForKey(systemStatusResponseDict, "xlFileThreshold");
          var autoTrashThreshold = (string) GetObjectForKey(systemStatusResponseDict, "autoTrashThreshold");
          var downloadThrottlingThreshold = (string) GetObjectForKey(systemStatusResponseDict, "downloadThrottlingThreshold");
          var uploadThrottlingThreshold = (string) GetObjectForKey(systemStatusResponseDict, "uploadThrottlingThreshold");
          var productVersion = (string) GetObjectForKey(systemStatusResponseDict, "productVersion");
          var welderixFolder = (Dictionary<string, object> ) GetObjectForKey(systemStatusResponseDict, "welderixFolder");
          var proSyncFolders = (ArrayList) GetObjectForKey(systemStatusResponseDict, "proSyncFolders");
          var syncRequests = (ArrayList) GetObjectForKey(systemStatusResponseDict, "syncRequests");
          var expandRequests = (ArrayList) GetObjectForKey(systemStatusResponseDict, "expandRequests");
          var refreshChildOperations = (ArrayList) GetObjectForKey(systemStatusResponseDict, "refreshChildOperations");
          var trashItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "trashItems");
          var waitingItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "waitingItems");
          var notAllowedItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "notAllowedItems");
          var backupJobs = (ArrayList) GetObjectForKey(systemStatusResponseDict, "backupJobs");
          var oxygenMcpChatMenuEnabled = (bool) GetObjectForKey(systemStatusResponseDict, "oxygenMcpChatMenuEnabled");

          // Each list that is present adds its count. Example: 3 waiting items, a null not-allowed
          // list and 2 trash items give 5, which later shows the separator under those submenus.
          var numWaitingNotAllowedTrashItems = 0;
          
          if (waitingItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + waitingItems.Count;
          }
          if (notAllowedItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + notAllowedItems.Count;
          }
          if (trashItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + trashItems.Count;
          }

          // The chat item and its own separator go at the very top, above the syncing submenu.
          if (oxygenMcpChatMenuEnabled) {
            AddChatWithAgentItemToMainMenu(notifyIconContextMenuStrip);
            notifyIconContextMenuStrip.Items.Add(new ToolStripSeparator());
          }

          // The placeholders are added in display order even when they never become visible, so
          // their positions stay fixed whichever ones the refresh step later shows.
          AddSyncingMenuToMainMenu(notifyIconContextMenuStrip);
          AddBackupStatusMenuToMainMenu(notifyIconContextMenuStrip);
          // Starts hidden and is shown later only for a signed-in, activated account.
          syncAndBackupStatusSeparator = new ToolStripSeparator();
          syncAndBackupStatusSeparator.Visible = false;
          notifyIconContextMenuStrip.Items.Add(syncAndBackupStatusSeparator);
          AddWaitingMenuToMainMenu(notifyIconContextMenuStrip);
          AddNotAllowedMenuToMainMenu(notifyIconContextMenuStrip);
          AddTrashMenuToMainMenu(notifyIconContextMenuStrip);
          waitingNotAllowedTrashSeparator = new ToolStripSeparator();
          waitingNotAllowedTrashSeparator.Visible = false;
          notifyIconContextMenuStrip.Items.Add(waitingNotAllowedTrashSeparator);
          // Update item, placed under the status submenus.
          if (majorUpdateAvailable) {
            AddMajorUpdateItemToMainMenu(notifyIconContextMenuStrip);
          }
          
          // FOLDER
          if (hasSession && isActivated) {
            // Needs both a session and activation. The item is also left out when the folder
            // dictionary is null or has neither a name nor a path.
            AddOpenWelderixFolderItemToMainMenu(notifyIconContextMenuStrip, welderixFolder);
          }
          // FOLDER
           
          if (hasSession) {
            // The storage, usage-guide and announcements items need only a session.
            AddManageLinksItemToMainMenu(notifyIconContextMenuStrip);
            AddUsageGuideItemToMainMenu(notifyIconContextMenuStrip);
            AddForumAnnouncementsItemToMainMenu(notifyIconContextMenuStrip);
          }
          
          // One separator closes this block whenever an item in it could have been added. With no
          // session but an update available, it follows the update item alone.
          if (majorUpdateAvailable || hasSession) {
            notifyIconContextMenuStrip.Items.Add(new ToolStripSeparator());
          }
          
          if (hasSession) {
            // A premium subscription shows a disabled label. Otherwise the upgrade and
            // refresh-subscription actions are offered.
            if (validPremiumSubscription) {
              AddPremiumAccountItemToMainMenu(notifyIconContextMenuStrip);
            } else {
              AddUpgradeAccountItemToMainMenu(notifyIconContextMenuStrip);
              AddRefreshSubscriptionsItemToMainMenu(notifyIconContextMenuStrip);
            }
            // The Move item appears only when the folder status is exactly Active.
            AddMoveWelderixFolderItemToMainMenu(notifyIconContextMenuStrip, welderixFolder);
          }
          // The settings submenus are always added, hidden. They become visible only through the
          // refresh block below, for a signed-in, activated account.
          AddPlacholderThresholdMenuToMainMenu(notifyIconContextMenuStrip);
          AddAutoUnsyncThresholdMenuToMainMenu(notifyIconContextMenuStrip);
          AddThrottlingThresholdMenuToMainMenu(notifyIconContextMenuStrip);
          AddXLFileThresholdMenuToMainMenu(notifyIconContextMenuStrip);
          AddAutoTrashThresholdMenuToMainMenu(notifyIconContextMenuStrip);
          AddProSyncMenuToMainMenu(notifyIconContextMenuStrip);
          AddBackupJobsMenuToMainMenu(notifyIconContextMenuStrip);
          
          // Added for activated accounts and filled at the end by RefreshAuthorizedUserMenu.
          if (isActivated) {
            AddAuthorizedUserMenuToMainMenu(notifyIconContextMenuStrip);
          }
          
          // Without a session, an activated install gets Sign in and any other install gets Set
          // up.
          if(!hasSession) {
            if (isActivated) {
              // SIGN IN
              AddSignInItemToMainMenu(notifyIconContextMenuStrip);
              // SIGN IN
            } else {
              AddSetupWelderixItemToMainMenu(notifyIconContextMenuStrip);
            }
          }
          
          // The tail of the menu: version, detailed status, diagnostics and exit, always present.
          notifyIconContextMenuStrip.Items.Add(new ToolStripSeparator());
          
          // productVersion may be null when the key is missing; the item then shows no text.
          AddProductVersionItemToMainMenu(notifyIconContextMenuStrip, productVersion);
          AddDetailedWelderixStatusItemToMainMenu(notifyIconContextMenuStrip);

          AddSendDiagnosticsItemToMainMenu(notifyIconContextMenuStrip);
          AddExitItemToMainMenu(notifyIconContextMenuStrip);
          
          // Developer-only tail: the app-state submenus between two separators, followed by Sync
          // Preferences.
          if (!isProd) {
            notifyIconContextMenuStrip.Items.Add(new ToolStripSeparator());
            AddAppStateMenuToMainMenu(notifyIconContextMenuStrip);
            notifyIconContextMenuStrip.Items.Add(new ToolStripSeparator());
            AddBGSyncPrefsItemToMainMenu(notifyIconContextMenuStrip);
          }

          // Content is filled only for a signed-in, activated account; otherwise every placeholder
          // stays hidden. The syncing, settings, sync-folder and backup-jobs submenus become
          // visible unconditionally inside their refresh methods. Waiting, not-allowed, trash and
          // backup status appear only when they produce rows.
          if (hasSession && isActivated) {
            RefreshSyncingMenu(syncRequests, expandRequests, refreshChildOperations, syncEnabled, remoteScanEnabled);
            RefreshBackupStatusMenu(backupJobs, timeTillNextBackup, lastBackupTime);
            syncAndBackupStatusSeparator.Visible = true;
            RefreshWaitingMenu(waitingItems);
            RefreshNotAllowedMenu(notAllowedItems);
            RefreshTrashMenu(trashItems);
            if (numWaitingNotAllowedTrashItems > 0) {
              waitingNotAllowedTrashSeparator.Visible = true;
            }
            RefreshPlaceholderThresholdMenu(placeholderThreshold);
            // isProd is passed so the developer-only choices, the 1-minute auto unsync and the 1
            // MB split size, are listed outside production.
            RefreshAutoUnsyncThresholdMenu(autoUnsyncThreshold, isProd);
            RefreshThrottlingThresholdMenu(uploadThrottlingThreshold, downloadThrottlingThreshold);
            RefreshXLFileThresholdMenu(xlFileThreshold, isProd);
            RefreshAutoTrashThresholdMenu(autoTrashThreshold);
            RefreshProSyncMenu(proSyncFolders);
            RefreshBackupJobsMenu(backupJobs);
          }
          if (isActivated) {
            // Without a source type, "welderix" is passed so the account rows and Deauthorize
            // still show. RefreshAuthorizedUserMenu shows "not activated" only for an empty source
            // type.
            if (!string.IsNullOrEmpty(authorizedAccountSourceType)) {
              RefreshAuthorizedUserMenu(authorizedAccountSourceType, authorizedEmail);
            } else {
              RefreshAuthorizedUserMenu("welderix", authorizedEmail);
            }
          }

          // devResponseDict may be null here; every lookup then returns null and no app-state
          // submenu is shown.
          if (!isProd) {
            RefreshAppStateMenu(devResponseDict);
          }
        }
        // The strip is assigned to the icon only after it is complete, so the icon never holds a
        // partly built menu.
        notifyIconContextMenuStrip.ResumeLayout(false);
        notifyIcon.ContextMenuStrip = notifyIconContextMenuStrip;
      }
    }

    /// <summary>
    /// Timer callback, run on a pool thread. TryEnter drops this tick when the previous one is
    /// still running, which happens when the service call or the UI patch it waits on takes longer
    /// than 2000 ms. The icon is refreshed on every tick; the menu only while it is open.
    /// </summary>
    private void RefreshNotifyIcon(object state) 
    {
      if (Monitor.TryEnter(notifyIconRefreshLock))
      {
        try
        {
          RefreshIcon();
          if (notifyIconIsOpen)
          {
            RefreshNotifyIconContextMenu();
          }
        }
        finally
        {
          Monitor.Exit(notifyIconRefreshLock);
        }
      }
    }

    /// <summary>
    /// Updates the open menu without rebuilding it. The service is queried on the timer thread, and
    /// the results are captured in locals for a UI task that is started through uiTaskFactory and
    /// waited on. Only the syncing and backup-status submenus, the two separators and the developer
    /// submenus are updated. The waiting, not-allowed, trash, settings, sync-folder and backup-jobs
    /// submenus keep what they showed when the menu opened.
    /// </summary>
    private void RefreshNotifyIconContextMenu()
    {
      if (notifyIcon != null)
      {
        // Same query as the rebuild, but only the fields this update uses are read.
        Dictionary<string, object> systemStatusResponseDict = odriveappService.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ITEMS, null, false);
        if (systemStatusResponseDict != null)
        {
          var isProd = (bool) GetObjectForKey(systemStatusResponseDict, "isProd");
          Dictionary<string, object> devResponseDict = null;
          if (!isProd)
          {
            devResponseDict = odriveappService.SendCommandWithParameters(Commands.GET_DEV_SYSTEM_STATUS_ITEMS, null, false);
          }
          var isActivated = (bool) GetObjectForKey(systemStatusResponseDict, "isActivated");
          var hasSession = (bool) GetObjectForKey(systemStatusResponseDict, "hasSession");
          var syncEnabled = (bool) GetObjectForKey(systemStatusResponseDict, "syncEnabled");
          var remoteScanEnabled = (bool) GetObjectForKey(systemStatusResponseDict, "remoteScanEnabled");
          var timeTillNextBackup = (string) GetObjectForKey(systemStatusResponseDict, "timeTillNextBackup");
          var lastBackupTime = (string) GetObjectForKey(systemStatusResponseDict, "lastBackupTime");
          var placeholderThreshold = (string) GetObjectForKey(systemStatusResponseDict, "placeholderThreshold");
          var autoUnsyncThreshold = (string) GetObjectForKey(systemStatusResponseDict, "autoUnsyncThreshold");
          var xlFileThreshold = (string) GetObjectForKey(systemStatusResponseDict, "xlFileThreshold");
          var autoTrashThreshold = (string) GetObjectForKey(systemStatusResponseDict, "autoTrashThreshold");
          var downloadThrottlingThreshold = (string) GetObjectForKey(systemStatusResponseDict, "downloadThrottlingThreshold");
          var uploadThrottlingThreshold = (string) GetObjectForKey(systemStatusResponseDict, "uploadThrottlingThreshold");
          var proSyncFolders = (ArrayList) GetObjectForKey(systemStatusResponseDict, "proSyncFolders");
          var syncRequests = (ArrayList) GetObjectForKey(systemStatusResponseDict, "syncRequests");
          var expandRequests = (ArrayList) GetObjectForKey(systemStatusResponseDict, "expandRequests");
          var refreshChildOperations = (ArrayList) GetObjectForKey(systemStatusResponseDict, "refreshChildOperations");
          var trashItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "trashItems");
          var waitingItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "waitingItems");
          var notAllowedItems = (ArrayList) GetObjectForKey(systemStatusResponseDict, "notAllowedItems");
          var backupJobs = (ArrayList) GetObjectForKey(systemStatusResponseDict, "backupJobs");

          // Used only to show or hide the separator under the waiting, not-allowed and trash
          // submenus.
          var numWaitingNotAllowedTrashItems = 0;
          
          if (waitingItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + waitingItems.Count;
          }
          if (notAllowedItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + notAllowedItems.Count;
          }
          if (trashItems != null) {
            numWaitingNotAllowedTrashItems = numWaitingNotAllowedTrashItems + trashItems.Count;
          }

          // Wait() keeps this timer thread busy until the UI work is done, and with it
          // notifyIconRefreshLock. So at most one menu update is pending at any time.
          uiTaskFactory.StartNew(() =>
          {
            // TryEnter rather than lock: if a click is rebuilding the strip, this round is skipped
            // and the next tick, 2000 ms later, tries again.
            if (Monitor.TryEnter(mainMenuLock))
            {
              try
              {
                // Checked again inside the lock because the menu may have closed between the
                // service call and now. ContextMenuDidClose also sets ContextMenuStrip to null,
                // and this check keeps the next line from using that null strip.
                if (notifyIconIsOpen)
                {
                  notifyIcon.ContextMenuStrip.SuspendLayout();
                  if (hasSession && isActivated) {
                    RefreshSyncingMenu(syncRequests, expandRequests, refreshChildOperations, syncEnabled, remoteScanEnabled);
                    RefreshBackupStatusMenu(backupJobs, timeTillNextBackup, lastBackupTime);
                    syncAndBackupStatusSeparator.Visible = true;
                    // Unlike the rebuild, this update can also hide the separator again once all
                    // three lists have emptied.
                    if (numWaitingNotAllowedTrashItems > 0) {
                      waitingNotAllowedTrashSeparator.Visible = true;
                    } else {
                      waitingNotAllowedTrashSeparator.Visible = false;
                    }
                  }
                  // RefreshAppStateMenu would also accept a null dictionary; here it is simply not
                  // called.
                  if (!isProd && devResponseDict != null) {
                    RefreshAppStateMenu(devResponseDict);
                  }
                  // ResumeLayout(true) lays the strip out now, since the menu is on screen while
                  // it changes.
                  notifyIcon.ContextMenuStrip.ResumeLayout(true);
                }
              }
              finally
              {
                Monitor.Exit(mainMenuLock);
              }
            }
          }).Wait();
        }
      }
    }

    /// <summary>
    /// Hidden placeholder whose text and image are replaced on every refresh.
    /// </summary>
    private void AddSyncingMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      syncingSubMenu = new ToolStripMenuItem();
      syncingSubMenu.Name = "SyncRequests";
      syncingSubMenu.Text = "Ready to sync new changes";
      syncingSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(syncingSubMenu);
    }

    /// <summary>
    /// Rebuilds the syncing dropdown: three fixed action items and a separator, then rows for
    /// expand requests, sync requests and refresh-child operations in that order. All three lists
    /// share one 199-row budget. The header shows a count when anything is listed and otherwise
    /// shows whether automatic sync is on. Rows missing any required field are skipped and not
    /// counted.
    /// </summary>
    private void RefreshSyncingMenu(ArrayList syncRequests, ArrayList expandRequests, ArrayList refreshChildOperations, bool syncEnabled, bool remoteScanEnabled)
    {
      int numSyncItems = 0;
      bool overflow = false;
      
      syncingSubMenu.DropDown.SuspendLayout();
      syncingSubMenu.DropDownItems.Clear();
      
      // SYNC BUTTON
      var toggleSyncMenuItem = new ToolStripMenuItem();
      toggleSyncMenuItem.Name = "SyncControl";
      // The label and the command sent on click both come from syncEnabled as it was when this
      // menu was built. If it was true the click sends STOP_SYNC, otherwise START_SYNC.
      toggleSyncMenuItem.Text = (syncEnabled) ? "Stop automatic sync" : "Start automatic sync";
      toggleSyncMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(syncEnabled ? Commands.STOP_SYNC : Commands.START_SYNC, null, true);
        });
      };
      syncingSubMenu.DropDownItems.Add(toggleSyncMenuItem);
      
      // REMOTE SCAN BUTTON
      var toggleRemoteScanMenuItem = new ToolStripMenuItem();
      toggleRemoteScanMenuItem.Name = "RemoteScanControl";
      // Same pattern for background scanning: the label and the command both follow
      // remoteScanEnabled as captured at build time.
      toggleRemoteScanMenuItem.Text = (remoteScanEnabled) ? "Disable background scanning" : "Enable background scanning";
      toggleRemoteScanMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(remoteScanEnabled ? Commands.STOP_REMOTE_SCAN : Commands.START_REMOTE_SCAN, null, true);
        });
      };
      syncingSubMenu.DropDownItems.Add(toggleRemoteScanMenuItem);
      
      var syncActivityMenuItem = new ToolStripMenuItem();
      syncActivityMenuItem.Name = "SyncLog";
      syncActivityMenuItem.Text = "Open sync activity log";
      syncActivityMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.OPEN_SYNC_ACTIVITY_LOG, null, true);
        });
      };
      syncingSubMenu.DropDownItems.Add(syncActivityMenuItem);
      
      syncingSubMenu.DropDownItems.Add(new ToolStripSeparator());

      // Expand requests come first, so under the 199-row cap they can use up the budget before any
      // sync request or child operation is listed.
      if (expandRequests != null)
      {
        foreach (Dictionary<string, object> expandRequest in expandRequests)
        {
          if (numSyncItems >= MAX_ITEMS_TO_DISPLAY)
          {
            overflow = true;
            break;
          }
          var name = (string) GetObjectForKey(expandRequest, "name");
          // percentComplete must come as a boxed int or be missing; unboxing to int? requires that
          // exact type.
          var percentComplete = (int?) GetObjectForKey(expandRequest, "percentComplete");
          var requestId = (string) GetObjectForKey(expandRequest, "requestId");
          // All three fields must be present, otherwise the entry is skipped without using up a
          // row.
          if (name != null && percentComplete != null && requestId != null) {
            // Ampersands are doubled because WinForms menu text treats a single & as a mnemonic
            // marker. Example: name "R&D" at 42 gives "R&&D 42%", which is displayed as "R&D 42%".
            // At 0 percent the percentage is dropped and only the name is shown.
            var requestText = string.Format("{0} {1:0.##}%", name.Replace("&", "&&"), percentComplete);
            if (percentComplete == 0) {
              requestText = name.Replace("&", "&&");
            }

            var syncingMenuItem = new ToolStripMenuItem();
            syncingMenuItem.Name = name;
            syncingMenuItem.Text = requestText;
            syncingMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("requestId", requestId);
                dict.Add("name", name);
                // The click opens the cancel dialog for this request. requestId and name are the
                // values captured for this row when it was built.
                odriveappService.SendCommandWithParameters(Commands.RENDER_CANCEL_EXPAND_DIALOG, dict, true);
              });
            };
            syncingSubMenu.Image = Properties.Resources.syncingbadge;
            syncingSubMenu.DropDownItems.Add(syncingMenuItem);
            numSyncItems++;
          }
        }
      }

      if (syncRequests != null)
      {
        foreach (Dictionary<string, object> syncRequest in syncRequests)
        {
          if (numSyncItems >= MAX_ITEMS_TO_DISPLAY)
          {
            overflow = true;
            break;
          }
          var firstItemName = (string) GetObjectForKey(syncRequest, "firstItemName");
          // hasMultipleItems is required as well. When it is true the row reads "Multiple items"
          // instead of the first item's name.
          var requestHasMultipleItems = (bool?) GetObjectForKey(syncRequest, "hasMultipleItems");
          var percentComplete = (int?) GetObjectForKey(syncRequest, "percentComplete");
          var requestId = (string) GetObjectForKey(syncRequest, "requestId");
          if (firstItemName != null && requestHasMultipleItems != null && percentComplete != null && requestId != null) {
            var requestName = (bool) requestHasMultipleItems ? "Multiple items" : firstItemName.Replace("&", "&&");
            var requestText = string.Format("{0} {1:0.##}%", requestName, percentComplete);
            if (percentComplete == 0) {
              requestText = requestName;
            }

            var syncingMenuItem = new ToolStripMenuItem();
            syncingMenuItem.Name = requestName;
            syncingMenuItem.Text = requestText;
            syncingMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("requestId", requestId);
                dict.Add("firstItemName", firstItemName);
                // The nullable bool is boxed as it is; the check above guarantees it is true or
                // false, never null.
                dict.Add("hasMultipleItems", requestHasMultipleItems);
                odriveappService.SendCommandWithParameters(Commands.RENDER_CANCEL_SYNC_DIALOG, dict, true);
              });
            };
            syncingSubMenu.Image = Properties.Resources.syncingbadge;
            syncingSubMenu.DropDownItems.Add(syncingMenuItem);
            numSyncItems++;
          }
        }
      }
      
      if (refreshChildOperations != null)
      {
        foreach (Dictionary<string, object> refreshChildOperation in refreshChildOperations)
        {
          if (numSyncItems >= MAX_ITEMS_TO_DISPLAY)
          {
            overflow = true;
            break;
          }
          var name = (string) GetObjectForKey(refreshChildOperation, "name");
          var percentComplete = (int?) GetObjectForKey(refreshChildOperation, "percentComplete");
          var operationId = (string) GetObjectForKey(refreshChildOperation, "operationId");
          // Child operations are keyed by operationId rather than requestId, and the click sends
          // that id to their own cancel dialog.
          if (name != null && percentComplete != null && operationId != null) {
            var requestText = string.Format("{0} {1:0.##}%", name.Replace("&", "&&"), percentComplete);
            if (percentComplete == 0) {
              requestText = name.Replace("&", "&&");
            }

            var syncingMenuItem = new ToolStripMenuItem();
            syncingMenuItem.Name = name;
            syncingMenuItem.Text = requestText;
            syncingMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("operationId", operationId);
                dict.Add("name", name);
                odriveappService.SendCommandWithParameters(Commands.RENDER_CANCEL_BACKGROUND_SYNC_DIALOG, dict, true);
              });
            };
            // Child-operation rows carry the badge image on the row itself, while the other two
            // loops set it on the header.
            syncingMenuItem.Image = Properties.Resources.syncingbadge;
            syncingSubMenu.DropDownItems.Add(syncingMenuItem);
            numSyncItems++;
          }
        }
      }

      // On overflow the header count switches from rows shown to the raw lengths of the lists.
      // Example: 150 expand requests and 100 sync requests fill 199 rows (150 plus 49), the next
      // check adds "...", and the header reads "Syncing changes (250)". Without overflow the
      // header counts only listed rows, leaving out entries skipped for missing fields.
      if (overflow)
      {
        var overflowMenuItem = new ToolStripMenuItem();
        overflowMenuItem.Name = "overflow";
        overflowMenuItem.Text = "...";
        overflowMenuItem.Enabled = false;
        syncingSubMenu.DropDownItems.Add(overflowMenuItem);
        numSyncItems = 0;
        if (expandRequests != null) {
          numSyncItems = numSyncItems + expandRequests.Count;
        }
        if (syncRequests != null) {
          numSyncItems = numSyncItems + syncRequests.Count;
        }
        if (refreshChildOperations != null) {
          numSyncItems = numSyncItems + refreshChildOperations.Count;
        }
      }

      // Header priority: any count first, then "ready" when sync is on, then "stopped".
      if (numSyncItems != 0) 
      {
        syncingSubMenu.Text = string.Format("Syncing changes ({0})", numSyncItems);
      } 
      else if (syncEnabled) 
      {
        syncingSubMenu.Text = "Ready to sync new changes";
      } 
      else 
      {
        syncingSubMenu.Text = "Automatic sync stopped";
      }
      
      // The badge follows the final count and overrides whatever the loops set; with nothing
      // listed the header has no image.
      syncingSubMenu.Image = (numSyncItems != 0) ? Properties.Resources.syncingbadge : null;

      syncingSubMenu.Visible = true;
      syncingSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder; RefreshBackupStatusMenu decides whether it is shown.
    /// </summary>
    private void AddBackupStatusMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      backupStatusSubMenu = new ToolStripMenuItem();
      backupStatusSubMenu.Name = "BackupStatus";
      backupStatusSubMenu.Text = "Ready to backup";
      backupStatusSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(backupStatusSubMenu);
    }

    /// <summary>
    /// Builds the backup-status dropdown. Job rows are collected first and shown only when at least
    /// one job is processing; otherwise a disabled last-backup line takes their place. The
    /// run-or-cancel and log actions appear whenever the job list is non-empty. The header is shown
    /// only if some job produced a row.
    /// </summary>
    private void RefreshBackupStatusMenu(ArrayList backupJobs, string timeTillNextBackup, string lastBackupTime)
    {
      int numBackupItems = 0;
      bool processingJobs = false;
      var jobMenuItems = new List<ToolStripMenuItem>();
      
      backupStatusSubMenu.DropDown.SuspendLayout();
      backupStatusSubMenu.DropDownItems.Clear();
      if (backupJobs != null)
      {
        foreach (Dictionary<string, object> backupJob in backupJobs)
        {
          // The "..." row goes into jobMenuItems like the job rows, so it is shown only when a job
          // is processing.
          if (numBackupItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            jobMenuItems.Add(overflowMenuItem);
            break;
          }
          var name = (string) GetObjectForKey(backupJob, "name");
          var jobId = (string) GetObjectForKey(backupJob, "jobId");
          var percentComplete = (string) GetObjectForKey(backupJob, "percentComplete");
          var size = Convert.ToDouble(GetObjectForKey(backupJob, "size"));
          var processing = (bool?) GetObjectForKey(backupJob, "processing");
          // Rows need name, jobId, processing and a non-empty percentComplete. Here
          // percentComplete is a string, unlike the int used by the syncing rows.
          if (name != null && jobId != null && processing != null && percentComplete != null && percentComplete != "") {
            // Size is in bytes and is shown in MB with at most one decimal. Example: "Docs",
            // 1572864 bytes and "40" give "Docs 1.5MB 40%"; 5242880 bytes give "5MB".
            var requestText = size != 0 ? string.Format("{0} {1:0.#}MB {2}%", name.Replace("&", "&&"), size / 1048576d, percentComplete) : name.Replace("&", "&&");

            var backupMenuItem = new ToolStripMenuItem();
            backupMenuItem.Name = name;
            backupMenuItem.Text = requestText;
            backupMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("jobId", jobId);
                dict.Add("name", name);
                odriveappService.SendCommandWithParameters(Commands.RENDER_BACKUP_INFO_DIALOG, dict, true);
              });
            };
            backupMenuItem.Image = Properties.Resources.syncingbadge;

            jobMenuItems.Add(backupMenuItem);
            // A single processing job is enough to switch the whole submenu into "running" mode.
            if ((bool)processing) {
              processingJobs = true;
            }
            numBackupItems++;
          }
        }

        if (processingJobs) {
          foreach (ToolStripMenuItem item in jobMenuItems)
          {
            backupStatusSubMenu.DropDownItems.Add(item);
          }
        } else if (!string.IsNullOrEmpty(lastBackupTime)) {
          var lastBackupInfo = new ToolStripMenuItem();
          lastBackupInfo.Name = "LastBackup";
          lastBackupInfo.Enabled = false;
          // "never" is a value from the service that becomes "Backup has not run yet"; any other
          // text is shown as the time of the last backup.
          lastBackupInfo.Text = (lastBackupTime == "never") ? "Backup has not run yet" : string.Format("Last backup was at {0}", lastBackupTime);
          backupStatusSubMenu.DropDownItems.Add(lastBackupInfo);
        }

      // Runs inside the null check on backupJobs, so a null list adds no actions, and an empty
      // list adds none either.
      if (backupJobs.Count != 0) 
      {
        backupStatusSubMenu.DropDownItems.Add(new ToolStripSeparator());

        var triggerBackupMenuItem = new ToolStripMenuItem();
        triggerBackupMenuItem.Name = "BackupAction";
        // processingJobs is captured when the menu is built. The click sends STOP_BACKUP_JOBS if a
        // job was processing then and START_BACKUP_JOBS otherwise.
        triggerBackupMenuItem.Text = processingJobs ? "Cancel current backup" : "Run backup now";
        triggerBackupMenuItem.Click += (sender, e) =>
        {
          ThreadPool.QueueUserWorkItem((state) =>
          {
            odriveappService.SendCommandWithParameters(
              processingJobs ? Commands.STOP_BACKUP_JOBS : Commands.START_BACKUP_JOBS
            , null, true);
          });
        };
        backupStatusSubMenu.DropDownItems.Add(triggerBackupMenuItem);
        
        var backupActivityMenuItem = new ToolStripMenuItem();
        backupActivityMenuItem.Name = "BackupLog";
        backupActivityMenuItem.Text = "Open backup activity log";
        backupActivityMenuItem.Click += (sender, e) =>
        {
          ThreadPool.QueueUserWorkItem((state) =>
          {
            odriveappService.SendCommandWithParameters(Commands.OPEN_BACKUP_ACTIVITY_LOG, null, true);
          });
        };
        backupStatusSubMenu.DropDownItems.Add(backupActivityMenuItem);
      }

      }
      
      // Shown only when some job produced a row. The header then reads "Running backup (N)", with
      // N the raw job count, or else shows the service's timeTillNextBackup text. Example: 3 jobs
      // with one processing give "Running backup (3)".
      backupStatusSubMenu.Visible = (numBackupItems != 0);
      backupStatusSubMenu.Text = processingJobs ? string.Format("Running backup ({0})", backupJobs.Count) : timeTillNextBackup;
      backupStatusSubMenu.Image = processingJobs ? Properties.Resources.syncingbadge : null;

      backupStatusSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the waiting list.
    /// </summary>
    private void AddWaitingMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      waitingSubMenu = new ToolStripMenuItem();
      waitingSubMenu.Name = "Waiting";
      waitingSubMenu.Text = "Nothing Waiting";
      waitingSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(waitingSubMenu);
    }

    /// <summary>
    /// Lists waiting items that have both a name and a folderPath. Clicking one sends the item's
    /// whole dictionary to the waiting-item dialog.
    /// </summary>
    private void RefreshWaitingMenu(ArrayList waitingItems)
    {
      int numWaitingItems = 0;
      
      waitingSubMenu.DropDown.SuspendLayout();
      waitingSubMenu.DropDownItems.Clear();
      if (waitingItems != null)
      {
        foreach (Dictionary<string, object> waitingItem in waitingItems)
        {
          if (numWaitingItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            waitingSubMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var name = (string) GetObjectForKey(waitingItem, "name");
          var folderPath = (string) GetObjectForKey(waitingItem, "folderPath");
          if (name != null && folderPath != null) {
            var waitingMenuItem = new ToolStripMenuItem();
            waitingMenuItem.Name = name;
            waitingMenuItem.Text = name.Replace("&", "&&");
            waitingMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                // The dictionary from the response is sent back as it is, not rebuilt from the
                // fields read above.
                dict.Add("waitingItem", waitingItem);
                odriveappService.SendCommandWithParameters(Commands.RENDER_WAITING_ITEM_DIALOG, dict, true);
              });
            };
            waitingSubMenu.DropDownItems.Add(waitingMenuItem);
            numWaitingItems++;
          }
        }
      }
      // Visibility depends on the rows listed, but the header count uses the raw list length.
      // Example: 4 entries, one without a folderPath, list 3 rows under "Waiting (4)". With 199
      // entries or more a "+" is added, as in "Waiting (250+)".
      waitingSubMenu.Visible = (numWaitingItems != 0);
      if (waitingItems != null && waitingItems.Count >= MAX_ITEMS_TO_DISPLAY)
      {
        waitingSubMenu.Text = string.Format("Waiting ({0}+)", waitingItems.Count);
      }
      else 
      {
        waitingSubMenu.Text = (numWaitingItems == 0) ? "Nothing waiting" : string.Format("Waiting ({0})", waitingItems.Count);
      }
      waitingSubMenu.DropDown.ResumeLayout(true);
    }

    private void AddNotAllowedMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      notAllowedSubMenu = new ToolStripMenuItem();
      notAllowedSubMenu.Name = "NotAllowed";
      notAllowedSubMenu.Text = "No not allowed items";
      notAllowedSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(notAllowedSubMenu);
    }

    /// <summary>
    /// Lists not-allowed items that have a name. Clicking one sends the item's whole dictionary to
    /// its dialog. The header follows the same counting scheme as the waiting submenu.
    /// </summary>
    private void RefreshNotAllowedMenu(ArrayList notAllowedItems)
    {
      int numNotAllowedItems = 0;
      
      notAllowedSubMenu.DropDown.SuspendLayout();
      notAllowedSubMenu.DropDownItems.Clear();
      if (notAllowedItems != null)
      {
        foreach (Dictionary<string, object> notAllowedItem in notAllowedItems)
        {
          if (numNotAllowedItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            notAllowedSubMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var name = (string) GetObjectForKey(notAllowedItem, "name");
          if (name != null) {
            var notAllowedMenuItem = new ToolStripMenuItem();
            notAllowedMenuItem.Name = name;
            notAllowedMenuItem.Text = name.Replace("&", "&&");
            notAllowedMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("notAllowedItem", notAllowedItem);
                odriveappService.SendCommandWithParameters(Commands.RENDER_NOT_ALLOWED_ITEM_DIALOG, dict, true);
              });
            };
            notAllowedSubMenu.DropDownItems.Add(notAllowedMenuItem);
            numNotAllowedItems++;
          }
        }
      }
      notAllowedSubMenu.Visible = (numNotAllowedItems != 0);
      if (notAllowedItems != null && notAllowedItems.Count >= MAX_ITEMS_TO_DISPLAY)
      {
        notAllowedSubMenu.Text = string.Format("Not Allowed ({0}+)", notAllowedItems.Count);
      }
      else
      {
        notAllowedSubMenu.Text = (numNotAllowedItems == 0) ? "No not allowed items" : string.Format("Not Allowed ({0})", notAllowedItems.Count);
      }
      notAllowedSubMenu.DropDown.ResumeLayout(true);
    }

    private void AddTrashMenuToMainMenu(welderixNotifyIconContextMenuStrip  notifyIconContextMenuStrip)
    {
      trashSubMenu = new ToolStripMenuItem();
      trashSubMenu.Name = "Trash";
      trashSubMenu.Text = "No trash";
      trashSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(trashSubMenu);
    }

    /// <summary>
    /// When the list has entries, fixed rows come first: empty all, restore all, a separator and a
    /// disabled "Click to recover" hint. One row per trash item follows. The fixed rows do not
    /// count toward the 199 cap, which applies only to item rows.
    /// </summary>
    private void RefreshTrashMenu(ArrayList trashItems)
    {
      int numTrashItems = 0;
      
      trashSubMenu.DropDown.SuspendLayout();
      trashSubMenu.DropDownItems.Clear();
      if (trashItems != null)
      {
        if (trashItems.Count > 0)
        {
          var emptyTrashMenuItem = new ToolStripMenuItem();
          emptyTrashMenuItem.Name = "EmptyTrash";
          emptyTrashMenuItem.Text = "Empty trash and sync all deletes";
          emptyTrashMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              odriveappService.SendCommandWithParameters(Commands.RENDER_EMPTY_TRASH_DIALOG, null, true);
            });
          };

          var restoreTrashMenuItem = new ToolStripMenuItem();
          restoreTrashMenuItem.Name = "RestoreTrash";
          restoreTrashMenuItem.Text = "Restore all trashed items";
          restoreTrashMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              odriveappService.SendCommandWithParameters(Commands.RENDER_RESTORE_TRASH_DIALOG, null, true);
            });
          };

          trashSubMenu.DropDownItems.Add(emptyTrashMenuItem);
          trashSubMenu.DropDownItems.Add(restoreTrashMenuItem);
          trashSubMenu.DropDownItems.Add(new ToolStripSeparator());

          var recoverTrashMenuItem = new ToolStripMenuItem();
          recoverTrashMenuItem.Name = "RecoverTrash";
          recoverTrashMenuItem.Text = "Click to recover";
          recoverTrashMenuItem.Enabled = false;

          trashSubMenu.DropDownItems.Add(recoverTrashMenuItem);
        }
        
        // Each row is then added below the fixed actions; an empty list adds nothing and the
        // submenu stays hidden.
        foreach (Dictionary<string, object> trashItem in trashItems)
        {
          if (numTrashItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            trashSubMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var description = (string) GetObjectForKey(trashItem, "description");
          var name = (string) GetObjectForKey(trashItem, "name");
          var folderPath = (string) GetObjectForKey(trashItem, "folderPath");
          // Rows need description, name and folderPath. The text is the service's description as
          // given, and a click sends name and folderPath to the sync-delete dialog.
          if (description != null && name != null && folderPath != null) {
            var trashMenuItem = new ToolStripMenuItem();
            trashMenuItem.Name = name;
            trashMenuItem.Text = description;
            trashMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("name", name);
                dict.Add("folderPath", folderPath);
                odriveappService.SendCommandWithParameters(Commands.RENDER_SYNC_DELETE_DIALOG, dict, true);
              });
            };
            trashSubMenu.DropDownItems.Add(trashMenuItem);
            numTrashItems++;
          }
        }
      }
      // Same header scheme as the waiting submenu: visibility from rows listed, count from the raw
      // list length, and a "+" at 199 entries or more.
      trashSubMenu.Visible = (numTrashItems != 0);
      if (trashItems != null && trashItems.Count >= MAX_ITEMS_TO_DISPLAY)
      {
        trashSubMenu.Text = string.Format("Trash bin ({0}+)", trashItems.Count);
      }
      else
      {
        trashSubMenu.Text = (numTrashItems == 0) ? "No trash" : string.Format("Trash bin ({0})", trashItems.Count);
      }
      trashSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the auto-download setting.
    /// </summary>
    private void AddPlacholderThresholdMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      placeholderThresholdSubMenu = new ToolStripMenuItem();
      placeholderThresholdSubMenu.Name = "AutoDownload";
      placeholderThresholdSubMenu.Text = "Set auto download";
      placeholderThresholdSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(placeholderThresholdSubMenu);
    }

    /// <summary>
    /// Lists the five auto-download choices. The current one gets the "(current)" label, is
    /// disabled and has no click handler; every other one sends SET_PLACEHOLDER_THRESHOLD with its
    /// wire value. A value that matches none leaves all five enabled and unmarked. With a null or
    /// empty threshold the submenu is still shown, with an empty dropdown.
    /// </summary>
    private void RefreshPlaceholderThresholdMenu(string placeholderThreshold)
    {
      placeholderThresholdSubMenu.DropDown.SuspendLayout();
      placeholderThresholdSubMenu.DropDownItems.Clear();
      if(!string.IsNullOrEmpty(placeholderThreshold)) 
      {
        var neverDownloadPlaceholderThresholdMenuItem = new ToolStripMenuItem();
        neverDownloadPlaceholderThresholdMenuItem.Name = "NeverDownloadPlaceholderThreshold";
        // Example: with "medium" current, this entry reads "Never download", is enabled, and a
        // click sends threshold "neverDownload".
        neverDownloadPlaceholderThresholdMenuItem.Text = (placeholderThreshold == PLACEHOLDER_THRESHOLD_NEVER_DOWNLOAD) ? PLACEHOLDER_THRESHOLD_STRING_NEVER_DOWNLOAD_CURRENT : PLACEHOLDER_THRESHOLD_STRING_NEVER_DOWNLOAD;
        neverDownloadPlaceholderThresholdMenuItem.Enabled = (placeholderThreshold != PLACEHOLDER_THRESHOLD_NEVER_DOWNLOAD);
        if (placeholderThreshold != PLACEHOLDER_THRESHOLD_NEVER_DOWNLOAD)
        {
          neverDownloadPlaceholderThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", PLACEHOLDER_THRESHOLD_NEVER_DOWNLOAD);
              odriveappService.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, dict, true);
            });
          };
        }
        placeholderThresholdSubMenu.DropDownItems.Add(neverDownloadPlaceholderThresholdMenuItem);

        var smallDownloadPlaceholderThresholdMenuItem = new ToolStripMenuItem();
        smallDownloadPlaceholderThresholdMenuItem.Name = "SmallDownloadPlaceholderThreshold";
        smallDownloadPlaceholderThresholdMenuItem.Text = (placeholderThreshold == PLACEHOLDER_THRESHOLD_SMALL) ? PLACEHOLDER_THRESHOLD_STRING_SMALL_CURRENT : PLACEHOLDER_THRESHOLD_STRING_SMALL;
        smallDownloadPlaceholderThresholdMenuItem.Enabled = (placeholderThreshold != PLACEHOLDER_THRESHOLD_SMALL);
        if (placeholderThreshold != PLACEHOLDER_THRESHOLD_SMALL)
        {
          smallDownloadPlaceholderThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", PLACEHOLDER_THRESHOLD_SMALL);
              odriveappService.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, dict, true);
            });
          };
        }
        placeholderThresholdSubMenu.DropDownItems.Add(smallDownloadPlaceholderThresholdMenuItem);

        var mediumDownloadPlaceholderThresholdMenuItem = new ToolStripMenuItem();
        mediumDownloadPlaceholderThresholdMenuItem.Name = "MediumDownloadPlaceholderThreshold";
        mediumDownloadPlaceholderThresholdMenuItem.Text = (placeholderThreshold == PLACEHOLDER_THRESHOLD_MEDIUM) ? PLACEHOLDER_THRESHOLD_STRING_MEDIUM_CURRENT : PLACEHOLDER_THRESHOLD_STRING_MEDIUM;
        mediumDownloadPlaceholderThresholdMenuItem.Enabled = (placeholderThreshold != PLACEHOLDER_THRESHOLD_MEDIUM);
        if (placeholderThreshold != PLACEHOLDER_THRESHOLD_MEDIUM)
        {
          mediumDownloadPlaceholderThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", PLACEHOLDER_THRESHOLD_MEDIUM);
              odriveappService.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, dict, true);
            });
          };
        }
        
        placeholderThresholdSubMenu.DropDownItems.Add(mediumDownloadPlaceholderThresholdMenuItem);

        var largeDownloadPlaceholderThresholdMenuItem = new ToolStripMenuItem();
        largeDownloadPlaceholderThresholdMenuItem.Name = "LargeDownloadPlaceholderThreshold";
        largeDownloadPlaceholderThresholdMenuItem.Text = (placeholderThreshold == PLACEHOLDER_THRESHOLD_LARGE) ? PLACEHOLDER_THRESHOLD_STRING_LARGE_CURRENT : PLACEHOLDER_THRESHOLD_STRING_LARGE;
        largeDownloadPlaceholderThresholdMenuItem.Enabled = (placeholderThreshold != PLACEHOLDER_THRESHOLD_LARGE);
        if (placeholderThreshold != PLACEHOLDER_THRESHOLD_LARGE)
        {
          largeDownloadPlaceholderThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", PLACEHOLDER_THRESHOLD_LARGE);
              odriveappService.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, dict, true);
            });
          };
        }
        placeholderThresholdSubMenu.DropDownItems.Add(largeDownloadPlaceholderThresholdMenuItem);

        var alwaysDownloadPlaceholderThresholdMenuItem = new ToolStripMenuItem();
        alwaysDownloadPlaceholderThresholdMenuItem.Name = "AlwaysDownloadPlaceholderThreshold";
        alwaysDownloadPlaceholderThresholdMenuItem.Text = (placeholderThreshold == PLACEHOLDER_THRESHOLD_ALWAYS_DOWNLOAD) ? PLACEHOLDER_THRESHOLD_STRING_ALWAYS_DOWNLOAD_CURRENT : PLACEHOLDER_THRESHOLD_STRING_ALWAYS_DOWNLOAD;
        alwaysDownloadPlaceholderThresholdMenuItem.Enabled = (placeholderThreshold != PLACEHOLDER_THRESHOLD_ALWAYS_DOWNLOAD);
        if (placeholderThreshold != PLACEHOLDER_THRESHOLD_ALWAYS_DOWNLOAD)
        {
          alwaysDownloadPlaceholderThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", PLACEHOLDER_THRESHOLD_ALWAYS_DOWNLOAD);
              odriveappService.SendCommandWithParameters(Commands.SET_PLACEHOLDER_THRESHOLD, dict, true);
            });
          };
        }
        placeholderThresholdSubMenu.DropDownItems.Add(alwaysDownloadPlaceholderThresholdMenuItem);
      }
      placeholderThresholdSubMenu.Visible = true;
      placeholderThresholdSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the auto-unsync setting.
    /// </summary>
    private void AddAutoUnsyncThresholdMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      autoUnsyncThresholdSubMenu = new ToolStripMenuItem();
      autoUnsyncThresholdSubMenu.Name = "AutoUnsync";
      autoUnsyncThresholdSubMenu.Text = "Set auto unsync";
      autoUnsyncThresholdSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(autoUnsyncThresholdSubMenu);
    }

    /// <summary>
    /// Same pattern as the auto-download menu, but a click sends RENDER_AUTO_UNSYNC_DIALOG with the
    /// chosen value rather than a set command. A current value of "custom" adds a final disabled
    /// "Custom (current)" row, and nothing here can select custom.
    /// </summary>
    private void RefreshAutoUnsyncThresholdMenu(string autoUnsyncThreshold, bool isProd)
    {
      autoUnsyncThresholdSubMenu.DropDown.SuspendLayout();
      autoUnsyncThresholdSubMenu.DropDownItems.Clear();
      if(!string.IsNullOrEmpty(autoUnsyncThreshold)) 
      {
        var neverAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
        neverAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdNever";
        neverAutoUnsyncThresholdMenuItem.Text = (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_NEVER) ? AUTO_UNSYNC_THRESHOLD_STRING_NEVER_CURRENT : AUTO_UNSYNC_THRESHOLD_STRING_NEVER;
        neverAutoUnsyncThresholdMenuItem.Enabled = (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_NEVER);
        if (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_NEVER)
        {
          neverAutoUnsyncThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_UNSYNC_THRESHOLD_NEVER);
              odriveappService.SendCommandWithParameters(Commands.RENDER_AUTO_UNSYNC_DIALOG, dict, true);
            });
          };
        }
        autoUnsyncThresholdSubMenu.DropDownItems.Add(neverAutoUnsyncThresholdMenuItem);

        // The 1-minute choice is listed only outside production.
        if (!isProd) {
          var minuteAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
          minuteAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdMinute";
          minuteAutoUnsyncThresholdMenuItem.Text = (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_MINUTE) ? AUTO_UNSYNC_THRESHOLD_STRING_MINUTE_CURRENT : AUTO_UNSYNC_THRESHOLD_STRING_MINUTE;
          minuteAutoUnsyncThresholdMenuItem.Enabled = (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_MINUTE);
          if (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_MINUTE)
          {
            minuteAutoUnsyncThresholdMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("threshold", AUTO_UNSYNC_THRESHOLD_MINUTE);
                odriveappService.SendCommandWithParameters(Commands.RENDER_AUTO_UNSYNC_DIALOG, dict, true);
              });
            };
          }
          autoUnsyncThresholdSubMenu.DropDownItems.Add(minuteAutoUnsyncThresholdMenuItem);
        }

        var dayAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
        dayAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdDay";
        dayAutoUnsyncThresholdMenuItem.Text = (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_DAY) ? AUTO_UNSYNC_THRESHOLD_STRING_DAY_CURRENT : AUTO_UNSYNC_THRESHOLD_STRING_DAY;
        dayAutoUnsyncThresholdMenuItem.Enabled = (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_DAY);
        if (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_DAY)
        {
          dayAutoUnsyncThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_UNSYNC_THRESHOLD_DAY);
              odriveappService.SendCommandWithParameters(Commands.RENDER_AUTO_UNSYNC_DIALOG, dict, true);
            });
          };
        }
        autoUnsyncThresholdSubMenu.DropDownItems.Add(dayAutoUnsyncThresholdMenuItem);

        var weekAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
        weekAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdWeek";
        weekAutoUnsyncThresholdMenuItem.Text = (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_WEEK) ? AUTO_UNSYNC_THRESHOLD_STRING_WEEK_CURRENT : AUTO_UNSYNC_THRESHOLD_STRING_WEEK;
        weekAutoUnsyncThresholdMenuItem.Enabled = (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_WEEK);
        if (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_WEEK)
        {
          weekAutoUnsyncThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_UNSYNC_THRESHOLD_WEEK);
              odriveappService.SendCommandWithParameters(Commands.RENDER_AUTO_UNSYNC_DIALOG, dict, true);
            });
          };
        }
        autoUnsyncThresholdSubMenu.DropDownItems.Add(weekAutoUnsyncThresholdMenuItem);

        var monthAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
        monthAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdMonth";
        monthAutoUnsyncThresholdMenuItem.Text = (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_MONTH) ? AUTO_UNSYNC_THRESHOLD_STRING_MONTH_CURRENT : AUTO_UNSYNC_THRESHOLD_STRING_MONTH;
        monthAutoUnsyncThresholdMenuItem.Enabled = (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_MONTH);
        if (autoUnsyncThreshold != AUTO_UNSYNC_THRESHOLD_MONTH)
        {
          monthAutoUnsyncThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_UNSYNC_THRESHOLD_MONTH);
              odriveappService.SendCommandWithParameters(Commands.RENDER_AUTO_UNSYNC_DIALOG, dict, true);
            });
          };
        }
        autoUnsyncThresholdSubMenu.DropDownItems.Add(monthAutoUnsyncThresholdMenuItem);
        
        // Shown only when custom is already current; it is disabled and has no handler.
        if (autoUnsyncThreshold == AUTO_UNSYNC_THRESHOLD_CUSTOM) {
          var customAutoUnsyncThresholdMenuItem = new ToolStripMenuItem();
          customAutoUnsyncThresholdMenuItem.Name = "AutoUnsyncThresholdCustom";
          customAutoUnsyncThresholdMenuItem.Text = AUTO_UNSYNC_THRESHOLD_STRING_CUSTOM_CURRENT;
          customAutoUnsyncThresholdMenuItem.Enabled = false;

          autoUnsyncThresholdSubMenu.DropDownItems.Add(customAutoUnsyncThresholdMenuItem);
        }
      }
      autoUnsyncThresholdSubMenu.Visible = true;
      autoUnsyncThresholdSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the bandwidth settings.
    /// </summary>
    private void AddThrottlingThresholdMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      throttlingThresholdSubMenu = new ToolStripMenuItem();
      throttlingThresholdSubMenu.Name = "BandwidthThrottling";
      throttlingThresholdSubMenu.Text = "Set bandwidth throttling";
      throttlingThresholdSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(throttlingThresholdSubMenu);
    }

    /// <summary>
    /// Two independent blocks, download then upload, each headed by a disabled label and holding
    /// Unlimited, Normal and Limited. A block is left out when its value is null or empty. The
    /// separator belongs to the download block, so it appears only when the download block does.
    /// </summary>
    private void RefreshThrottlingThresholdMenu(string uploadThrottlingThreshold, string downloadThrottlingThreshold)
    {
      throttlingThresholdSubMenu.DropDown.SuspendLayout();
      throttlingThresholdSubMenu.DropDownItems.Clear();
      if(!string.IsNullOrEmpty(downloadThrottlingThreshold)) 
      {
        var downloadMenuItem = new ToolStripMenuItem();
        downloadMenuItem.Name = "DownloadThreshold";
        downloadMenuItem.Text = "Download speed";
        downloadMenuItem.Enabled = false;
        
        throttlingThresholdSubMenu.DropDownItems.Add(downloadMenuItem);
        
        var unlimitedDownloadThreshold = new ToolStripMenuItem();
        unlimitedDownloadThreshold.Name = "DownloadThrottlingThresholdUnlimited";
        unlimitedDownloadThreshold.Text = (downloadThrottlingThreshold == DOWNLOAD_THROTTLING_THRESHOLD_UNLIMITED) ? DOWNLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED_CURRENT : DOWNLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED;
        unlimitedDownloadThreshold.Enabled = (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_UNLIMITED);
        if (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_UNLIMITED)
        {
          unlimitedDownloadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", DOWNLOAD_THROTTLING_THRESHOLD_UNLIMITED);
              odriveappService.SendCommandWithParameters(Commands.SET_DOWNLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(unlimitedDownloadThreshold);
        
        var normalDownloadThreshold = new ToolStripMenuItem();
        normalDownloadThreshold.Name = "DownloadThrottlingThresholdNormal";
        normalDownloadThreshold.Text = (downloadThrottlingThreshold == DOWNLOAD_THROTTLING_THRESHOLD_NORMAL) ? DOWNLOAD_THROTTLING_THRESHOLD_STRING_NORMAL_CURRENT : DOWNLOAD_THROTTLING_THRESHOLD_STRING_NORMAL;
        normalDownloadThreshold.Enabled = (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_NORMAL);
        if (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_NORMAL)
        {
          normalDownloadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", DOWNLOAD_THROTTLING_THRESHOLD_NORMAL);
              odriveappService.SendCommandWithParameters(Commands.SET_DOWNLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(normalDownloadThreshold);

        var limitedDownloadThreshold = new ToolStripMenuItem();
        limitedDownloadThreshold.Name = "DownloadThrottlingThresholdLimited";
        limitedDownloadThreshold.Text = (downloadThrottlingThreshold == DOWNLOAD_THROTTLING_THRESHOLD_LIMITED) ? DOWNLOAD_THROTTLING_THRESHOLD_STRING_LIMITED_CURRENT : DOWNLOAD_THROTTLING_THRESHOLD_STRING_LIMITED;
        limitedDownloadThreshold.Enabled = (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_LIMITED);
        if (downloadThrottlingThreshold != DOWNLOAD_THROTTLING_THRESHOLD_LIMITED)
        {
          limitedDownloadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", DOWNLOAD_THROTTLING_THRESHOLD_LIMITED);
              odriveappService.SendCommandWithParameters(Commands.SET_DOWNLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(limitedDownloadThreshold);

        throttlingThresholdSubMenu.DropDownItems.Add(new ToolStripSeparator());
      }
      
      // The upload block is built even when the download block was left out, in which case it
      // starts the dropdown.
      if(!string.IsNullOrEmpty(uploadThrottlingThreshold)) 
      {
        var uploadMenuItem = new ToolStripMenuItem();
        uploadMenuItem.Name = "UploadThreshold";
        uploadMenuItem.Text = "Upload speed";
        uploadMenuItem.Enabled = false;

        throttlingThresholdSubMenu.DropDownItems.Add(uploadMenuItem);
        
        var unlimitedUploadThreshold = new ToolStripMenuItem();
        unlimitedUploadThreshold.Name = "UploadThrottlingThresholdUnlimited";
        unlimitedUploadThreshold.Text = (uploadThrottlingThreshold == UPLOAD_THROTTLING_THRESHOLD_UNLIMITED) ? UPLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED_CURRENT : UPLOAD_THROTTLING_THRESHOLD_STRING_UNLIMITED;
        unlimitedUploadThreshold.Enabled = (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_UNLIMITED);
        if (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_UNLIMITED)
        {
          unlimitedUploadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", UPLOAD_THROTTLING_THRESHOLD_UNLIMITED);
              odriveappService.SendCommandWithParameters(Commands.SET_UPLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(unlimitedUploadThreshold);
        
        var normalUploadThreshold = new ToolStripMenuItem();
        normalUploadThreshold.Name = "UploadThrottlingThresholdNormal";
        normalUploadThreshold.Text = (uploadThrottlingThreshold == UPLOAD_THROTTLING_THRESHOLD_NORMAL) ? UPLOAD_THROTTLING_THRESHOLD_STRING_NORMAL_CURRENT : UPLOAD_THROTTLING_THRESHOLD_STRING_NORMAL;
        normalUploadThreshold.Enabled = (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_NORMAL);
        if (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_NORMAL)
        {
          normalUploadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", UPLOAD_THROTTLING_THRESHOLD_NORMAL);
              odriveappService.SendCommandWithParameters(Commands.SET_UPLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(normalUploadThreshold);

        var limitedUploadThreshold = new ToolStripMenuItem();
        limitedUploadThreshold.Name = "UploadThrottlingThresholdLimited";
        limitedUploadThreshold.Text = (uploadThrottlingThreshold == UPLOAD_THROTTLING_THRESHOLD_LIMITED) ? UPLOAD_THROTTLING_THRESHOLD_STRING_LIMITED_CURRENT : UPLOAD_THROTTLING_THRESHOLD_STRING_LIMITED;
        limitedUploadThreshold.Enabled = (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_LIMITED);
        if (uploadThrottlingThreshold != UPLOAD_THROTTLING_THRESHOLD_LIMITED)
        {
          limitedUploadThreshold.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", UPLOAD_THROTTLING_THRESHOLD_LIMITED);
              odriveappService.SendCommandWithParameters(Commands.SET_UPLOAD_THROTTLING_THRESHOLD, dict, true);
            });
          };
        }
        throttlingThresholdSubMenu.DropDownItems.Add(limitedUploadThreshold);
      }

      throttlingThresholdSubMenu.Visible = true;
      throttlingThresholdSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the large-file split setting.
    /// </summary>
    private void AddXLFileThresholdMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      xlFileThresholdSubMenu = new ToolStripMenuItem();
      xlFileThresholdSubMenu.Name = "XLFileThreshold";
      xlFileThresholdSubMenu.Text = "Split large files";
      xlFileThresholdSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(xlFileThresholdSubMenu);
    }

    /// <summary>
    /// Same pattern for the size above which files are split. The current size is disabled and
    /// labelled, and any other choice sends SET_XL_FILE_THRESHOLD with its wire value. Never, 100
    /// MB, 500 MB, 1 GB and 2 GB are always listed when a value is present.
    /// </summary>
    private void RefreshXLFileThresholdMenu(string xlFileThreshold, bool isProd)
    {
      xlFileThresholdSubMenu.DropDown.SuspendLayout();
      xlFileThresholdSubMenu.DropDownItems.Clear();
      if(!string.IsNullOrEmpty(xlFileThreshold)) 
      {
        var neverXLFileThresholdMenuItem = new ToolStripMenuItem();
        neverXLFileThresholdMenuItem.Name = "XLFileThresholdNever";
        neverXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_NEVER) ? XL_FILE_THRESHOLD_STRING_NEVER_CURRENT : XL_FILE_THRESHOLD_STRING_NEVER;
        neverXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_NEVER);
        if (xlFileThreshold != XL_FILE_THRESHOLD_NEVER)
        {
          neverXLFileThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", XL_FILE_THRESHOLD_NEVER);
              odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
            });
          };
        }
        xlFileThresholdSubMenu.DropDownItems.Add(neverXLFileThresholdMenuItem);
        
        // The 1 MB choice is listed only outside production.
        if (!isProd) {
          var extraSmallXLFileThresholdMenuItem = new ToolStripMenuItem();
          extraSmallXLFileThresholdMenuItem.Name = "XLFileThresholdExtraSmall";
          extraSmallXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_EXTRA_SMALL) ? XL_FILE_THRESHOLD_STRING_EXTRA_SMALL_CURRENT : XL_FILE_THRESHOLD_STRING_EXTRA_SMALL;
          extraSmallXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_EXTRA_SMALL);
          if (xlFileThreshold != XL_FILE_THRESHOLD_EXTRA_SMALL)
          {
            extraSmallXLFileThresholdMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("threshold", XL_FILE_THRESHOLD_EXTRA_SMALL);
                odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
              });
            };
          }
          xlFileThresholdSubMenu.DropDownItems.Add(extraSmallXLFileThresholdMenuItem);
        }

        var smallXLFileThresholdMenuItem = new ToolStripMenuItem();
        smallXLFileThresholdMenuItem.Name = "XLFileThresholdSmall";
        smallXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_SMALL) ? XL_FILE_THRESHOLD_STRING_SMALL_CURRENT : XL_FILE_THRESHOLD_STRING_SMALL;
        smallXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_SMALL);
        if (xlFileThreshold != XL_FILE_THRESHOLD_SMALL)
        {
          smallXLFileThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", XL_FILE_THRESHOLD_SMALL);
              odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
            });
          };
        }
        xlFileThresholdSubMenu.DropDownItems.Add(smallXLFileThresholdMenuItem);

        var mediumXLFileThresholdMenuItem = new ToolStripMenuItem();
        mediumXLFileThresholdMenuItem.Name = "XLFileThresholdMedium";
        mediumXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_MEDIUM) ? XL_FILE_THRESHOLD_STRING_MEDIUM_CURRENT : XL_FILE_THRESHOLD_STRING_MEDIUM;
        mediumXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_MEDIUM);
        if (xlFileThreshold != XL_FILE_THRESHOLD_MEDIUM)
        {
          mediumXLFileThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", XL_FILE_THRESHOLD_MEDIUM);
              odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
            });
          };
        }
        
        xlFileThresholdSubMenu.DropDownItems.Add(mediumXLFileThresholdMenuItem);

        var largeXLFileThresholdMenuItem = new ToolStripMenuItem();
        largeXLFileThresholdMenuItem.Name = "XLFileThresholdLarge";
        largeXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_LARGE) ? XL_FILE_THRESHOLD_STRING_LARGE_CURRENT : XL_FILE_THRESHOLD_STRING_LARGE;
        largeXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_LARGE);
        if (xlFileThreshold != XL_FILE_THRESHOLD_LARGE)
        {
          largeXLFileThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", XL_FILE_THRESHOLD_LARGE);
              odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
            });
          };
        }
        xlFileThresholdSubMenu.DropDownItems.Add(largeXLFileThresholdMenuItem);

        var extraLargeXLFileThresholdMenuItem = new ToolStripMenuItem();
        extraLargeXLFileThresholdMenuItem.Name = "XLFileThresholdExtraLarge";
        extraLargeXLFileThresholdMenuItem.Text = (xlFileThreshold == XL_FILE_THRESHOLD_EXTRA_LARGE) ? XL_FILE_THRESHOLD_STRING_EXTRA_LARGE_CURRENT : XL_FILE_THRESHOLD_STRING_EXTRA_LARGE;
        extraLargeXLFileThresholdMenuItem.Enabled = (xlFileThreshold != XL_FILE_THRESHOLD_EXTRA_LARGE);
        if (xlFileThreshold != XL_FILE_THRESHOLD_EXTRA_LARGE)
        {
          extraLargeXLFileThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", XL_FILE_THRESHOLD_EXTRA_LARGE);
              odriveappService.SendCommandWithParameters(Commands.SET_XL_FILE_THRESHOLD, dict, true);
            });
          };
        }
        xlFileThresholdSubMenu.DropDownItems.Add(extraLargeXLFileThresholdMenuItem);
      }
      
      xlFileThresholdSubMenu.Visible = true;
      xlFileThresholdSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the auto-empty-trash setting.
    /// </summary>
    private void AddAutoTrashThresholdMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      autoTrashThresholdSubMenu = new ToolStripMenuItem();
      autoTrashThresholdSubMenu.Name = "AutoTrash";
      autoTrashThresholdSubMenu.Text = "Set auto empty trash";
      autoTrashThresholdSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(autoTrashThresholdSubMenu);
    }

    /// <summary>
    /// Five clickable choices (never, immediately, 15 minutes, 1 hour, 1 day), each sending
    /// SET_AUTO_TRASH_THRESHOLD unless it is current. A current "custom" value adds one disabled
    /// row at the end.
    /// </summary>
    private void RefreshAutoTrashThresholdMenu(string autoTrashThreshold)
    {
      autoTrashThresholdSubMenu.DropDown.SuspendLayout();
      autoTrashThresholdSubMenu.DropDownItems.Clear();
      if(!string.IsNullOrEmpty(autoTrashThreshold)) 
      {
        var neverAutoTrashThresholdMenuItem = new ToolStripMenuItem();
        neverAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdNever";
        neverAutoTrashThresholdMenuItem.Text = (autoTrashThreshold == AUTO_TRASH_THRESHOLD_NEVER) ? AUTO_TRASH_THRESHOLD_STRING_NEVER_CURRENT : AUTO_TRASH_THRESHOLD_STRING_NEVER;
        neverAutoTrashThresholdMenuItem.Enabled = (autoTrashThreshold != AUTO_TRASH_THRESHOLD_NEVER);
        if (autoTrashThreshold != AUTO_TRASH_THRESHOLD_NEVER)
        {
          neverAutoTrashThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_TRASH_THRESHOLD_NEVER);
              odriveappService.SendCommandWithParameters(Commands.SET_AUTO_TRASH_THRESHOLD, dict, true);
            });
          };
        }
        autoTrashThresholdSubMenu.DropDownItems.Add(neverAutoTrashThresholdMenuItem);

        var immediatelyAutoTrashThresholdMenuItem = new ToolStripMenuItem();
        immediatelyAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdImmediate";
        immediatelyAutoTrashThresholdMenuItem.Text = (autoTrashThreshold == AUTO_TRASH_THRESHOLD_IMMEDIATE) ? AUTO_TRASH_THRESHOLD_STRING_IMMEDIATE_CURRENT : AUTO_TRASH_THRESHOLD_STRING_IMMEDIATE;
        immediatelyAutoTrashThresholdMenuItem.Enabled = (autoTrashThreshold != AUTO_TRASH_THRESHOLD_IMMEDIATE);
        if (autoTrashThreshold != AUTO_TRASH_THRESHOLD_IMMEDIATE)
        {
          immediatelyAutoTrashThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_TRASH_THRESHOLD_IMMEDIATE);
              odriveappService.SendCommandWithParameters(Commands.SET_AUTO_TRASH_THRESHOLD, dict, true);
            });
          };
        }
        autoTrashThresholdSubMenu.DropDownItems.Add(immediatelyAutoTrashThresholdMenuItem);

        var fifteenAutoTrashThresholdMenuItem = new ToolStripMenuItem();
        fifteenAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdFifteenMins";
        fifteenAutoTrashThresholdMenuItem.Text = (autoTrashThreshold == AUTO_TRASH_THRESHOLD_FIFTEEN_MINS) ? AUTO_TRASH_THRESHOLD_STRING_FIFTEEN_MINS_CURRENT : AUTO_TRASH_THRESHOLD_STRING_FIFTEEN_MINS;
        fifteenAutoTrashThresholdMenuItem.Enabled = (autoTrashThreshold != AUTO_TRASH_THRESHOLD_FIFTEEN_MINS);
        if (autoTrashThreshold != AUTO_TRASH_THRESHOLD_FIFTEEN_MINS)
        {
          fifteenAutoTrashThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_TRASH_THRESHOLD_FIFTEEN_MINS);
              odriveappService.SendCommandWithParameters(Commands.SET_AUTO_TRASH_THRESHOLD, dict, true);
            });
          };
        }
        autoTrashThresholdSubMenu.DropDownItems.Add(fifteenAutoTrashThresholdMenuItem);

        var hourAutoTrashThresholdMenuItem = new ToolStripMenuItem();
        hourAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdHour";
        hourAutoTrashThresholdMenuItem.Text = (autoTrashThreshold == AUTO_TRASH_THRESHOLD_HOUR) ? AUTO_TRASH_THRESHOLD_STRING_HOUR_CURRENT : AUTO_TRASH_THRESHOLD_STRING_HOUR;
        hourAutoTrashThresholdMenuItem.Enabled = (autoTrashThreshold != AUTO_TRASH_THRESHOLD_HOUR);
        if (autoTrashThreshold != AUTO_TRASH_THRESHOLD_HOUR)
        {
          hourAutoTrashThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_TRASH_THRESHOLD_HOUR);
              odriveappService.SendCommandWithParameters(Commands.SET_AUTO_TRASH_THRESHOLD, dict, true);
            });
          };
        }
        autoTrashThresholdSubMenu.DropDownItems.Add(hourAutoTrashThresholdMenuItem);

        var dayAutoTrashThresholdMenuItem = new ToolStripMenuItem();
        dayAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdDay";
        dayAutoTrashThresholdMenuItem.Text = (autoTrashThreshold == AUTO_TRASH_THRESHOLD_DAY) ? AUTO_TRASH_THRESHOLD_STRING_DAY_CURRENT : AUTO_TRASH_THRESHOLD_STRING_DAY;
        dayAutoTrashThresholdMenuItem.Enabled = (autoTrashThreshold != AUTO_TRASH_THRESHOLD_DAY);
        if (autoTrashThreshold != AUTO_TRASH_THRESHOLD_DAY)
        {
          dayAutoTrashThresholdMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("threshold", AUTO_TRASH_THRESHOLD_DAY);
              odriveappService.SendCommandWithParameters(Commands.SET_AUTO_TRASH_THRESHOLD, dict, true);
            });
          };
        }
        autoTrashThresholdSubMenu.DropDownItems.Add(dayAutoTrashThresholdMenuItem);

        if (autoTrashThreshold == AUTO_TRASH_THRESHOLD_CUSTOM) {
          var customAutoTrashThresholdMenuItem = new ToolStripMenuItem();
          customAutoTrashThresholdMenuItem.Name = "AutoTrashThresholdCustom";
          customAutoTrashThresholdMenuItem.Text = AUTO_TRASH_THRESHOLD_STRING_CUSTOM_CURRENT;
          customAutoTrashThresholdMenuItem.Enabled = false;

          autoTrashThresholdSubMenu.DropDownItems.Add(customAutoTrashThresholdMenuItem);
        }
      }
      autoTrashThresholdSubMenu.Visible = true;
      autoTrashThresholdSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the registered sync folders.
    /// </summary>
    private void AddProSyncMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      proSyncSubMenu = new ToolStripMenuItem();
      proSyncSubMenu.Name = "ProSync";
      proSyncSubMenu.Text = "Sync to welderix";
      proSyncSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(proSyncSubMenu);
    }

    /// <summary>
    /// Lists one "Open ... folder" row for each registered folder that has a name or a path. Status
    /// adds a suffix the same way as for the main folder item. With no rows, a disabled "No sync
    /// folders registered" row is shown instead, so the submenu is never empty.
    /// </summary>
    private void RefreshProSyncMenu(ArrayList proSyncFolders)
    {
      int numProSyncItems = 0;
      
      proSyncSubMenu.DropDown.SuspendLayout();
      proSyncSubMenu.DropDownItems.Clear();
      if (proSyncFolders != null)
      {
        foreach (Dictionary<string, object> proSyncFolder in proSyncFolders)
        {
          if (numProSyncItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            proSyncSubMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var name = (string) GetObjectForKey(proSyncFolder, "name");
          var path = (string) GetObjectForKey(proSyncFolder, "path");
          var status = (string) GetObjectForKey(proSyncFolder, "status");
          // name may be null when only the path is set; the null-conditional then formats an empty
          // name, giving "Open  folder".
          if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(path)) {
            var openProSyncFolderMenuItem = new ToolStripMenuItem();
            openProSyncFolderMenuItem.Name = "OpenProSyncFolder";
            openProSyncFolderMenuItem.Text = string.Format("Open {0} folder", name?.Replace("&", "&&"));
            openProSyncFolderMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                // The click sends the path captured for this row; it may be null or empty when
                // only a name was present.
                dict.Add("path", path);
                odriveappService.SendCommandWithParameters(Commands.OPEN_PRO_SYNC_FOLDER, dict, true);
              });
            };
            if (string.IsNullOrEmpty(status)) {
              openProSyncFolderMenuItem.Text = openProSyncFolderMenuItem.Text + " [initializing]";
            } else if (status == MOUNT_STATUS_MISSING) {
              openProSyncFolderMenuItem.Text = openProSyncFolderMenuItem.Text + " [missing]";
            } else if (status == MOUNT_STATUS_INVALID) {
              openProSyncFolderMenuItem.Text = openProSyncFolderMenuItem.Text + " [invalid]";
            }
            proSyncSubMenu.DropDownItems.Add(openProSyncFolderMenuItem);
            numProSyncItems++;
          }
        }
      }
      if (numProSyncItems == 0) {
        var noProSyncFoldersMenuItem = new ToolStripMenuItem();
        noProSyncFoldersMenuItem.Name = "NoProSyncFolders";
        noProSyncFoldersMenuItem.Text = "No sync folders registered";
        noProSyncFoldersMenuItem.Enabled = false;
        proSyncSubMenu.DropDownItems.Add(noProSyncFoldersMenuItem);
      }
      proSyncSubMenu.Visible = true;
      proSyncSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder for the backup jobs list.
    /// </summary>
    private void AddBackupJobsMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      backupJobsSubMenu = new ToolStripMenuItem();
      backupJobsSubMenu.Name = "Backup";
      backupJobsSubMenu.Text = "Backup to welderix";
      backupJobsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(backupJobsSubMenu);
    }

    /// <summary>
    /// The same job rows as the status submenu, but always listed. percentComplete only has to be
    /// non-null here, so an empty string passes. A click opens the backup info dialog. A separator
    /// and "Add new backup" always end the list, after the "No backups registered" row when nothing
    /// qualified.
    /// </summary>
    private void RefreshBackupJobsMenu(ArrayList backupJobs)
    {
      int numBackupItems = 0;
      
      backupJobsSubMenu.DropDown.SuspendLayout();
      backupJobsSubMenu.DropDownItems.Clear();
      if (backupJobs != null)
      {
        foreach (Dictionary<string, object> backupJob in backupJobs)
        {
          if (numBackupItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            backupJobsSubMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var name = (string) GetObjectForKey(backupJob, "name");
          var jobId = (string) GetObjectForKey(backupJob, "jobId");
          var percentComplete = (string) GetObjectForKey(backupJob, "percentComplete");
          var size = Convert.ToDouble(GetObjectForKey(backupJob, "size"));
          if (name != null && jobId != null && percentComplete != null) {
            var requestText = size != 0 ? string.Format("{0} {1:0.#}MB {2}%", name.Replace("&", "&&"), size / 1048576d, percentComplete) : name.Replace("&", "&&");

            var backupMenuItem = new ToolStripMenuItem();
            backupMenuItem.Name = name;
            backupMenuItem.Text = requestText;
            backupMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                var dict = new Dictionary<string, object>();
                dict.Add("jobId", jobId);
                dict.Add("name", name);
                odriveappService.SendCommandWithParameters(Commands.RENDER_BACKUP_INFO_DIALOG, dict, true);
              });
            };
            backupJobsSubMenu.DropDownItems.Add(backupMenuItem);
            numBackupItems++;
          }
        }
      }
      if (numBackupItems == 0) {
        var noBackupsMenuItem = new ToolStripMenuItem();
        noBackupsMenuItem.Name = "NoBackups";
        noBackupsMenuItem.Text = "No backups registered";
        noBackupsMenuItem.Enabled = false;
        backupJobsSubMenu.DropDownItems.Add(noBackupsMenuItem);
      }

      backupJobsSubMenu.DropDownItems.Add(new ToolStripSeparator());

      var addBackupMenuItem = new ToolStripMenuItem();
      addBackupMenuItem.Name = "AddNewBackup";
      addBackupMenuItem.Text = "Add new backup";
      addBackupMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.ADD_BACKUP, null, true);
        });
      };
      backupJobsSubMenu.DropDownItems.Add(addBackupMenuItem);
      backupJobsSubMenu.Visible  = true;
      backupJobsSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Hidden placeholder, added only for activated accounts.
    /// </summary>
    private void AddAuthorizedUserMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      authorizedUserSubMenu = new ToolStripMenuItem();
      authorizedUserSubMenu.Name = "AuthorizedUser";
      authorizedUserSubMenu.Text = "Authorized User";
      authorizedUserSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(authorizedUserSubMenu);
    }

    /// <summary>
    /// Builds the account rows: the source type and, if present, the email as disabled labels, then
    /// Deauthorize. An empty source type gives a single disabled "not activated" row instead.
    /// </summary>
    private void RefreshAuthorizedUserMenu(string authorizedAccountSourceType, string authorizedEmail)
    {
      authorizedUserSubMenu.DropDown.SuspendLayout();
      authorizedUserSubMenu.DropDownItems.Clear();
      if (!string.IsNullOrEmpty(authorizedAccountSourceType)) {
        var authorizedAccountSourceMenuItem = new ToolStripMenuItem();
        authorizedAccountSourceMenuItem.Name = "AuthorizedAccountSourceType";
        authorizedAccountSourceMenuItem.Text = authorizedAccountSourceType;
        authorizedAccountSourceMenuItem.Enabled = false;
        authorizedUserSubMenu.DropDownItems.Add(authorizedAccountSourceMenuItem);
        
        // A missing email becomes an empty string, so the Deauthorize dialog receives a string
        // rather than null; no email row is shown in that case.
        if (string.IsNullOrEmpty(authorizedEmail)) {
          authorizedEmail = "";
        } else {
          var authorizedEmailMenuItem = new ToolStripMenuItem();
          authorizedEmailMenuItem.Name = "AuthorizedEmail";
          authorizedEmailMenuItem.Text = authorizedEmail;
          authorizedEmailMenuItem.Enabled = false;
          authorizedUserSubMenu.DropDownItems.Add(authorizedEmailMenuItem);
        }
        
        var deauthorizeUserMenuItem = new ToolStripMenuItem();
        deauthorizeUserMenuItem.Name = "DeauthorizeUser";
        deauthorizeUserMenuItem.Text = "Deauthorize";
        // The handler captures authorizedEmail after the normalisation above together with the
        // source type, and sends both to the deauthorize dialog.
        deauthorizeUserMenuItem.Click += (sender, e) =>
        {
          ThreadPool.QueueUserWorkItem((state) =>
          {
            var dict = new Dictionary<string, object>();
            dict.Add("authorizedEmail", authorizedEmail);
            dict.Add("authorizedAccountSourceType", authorizedAccountSourceType);
            odriveappService.SendCommandWithParameters(Commands.RENDER_DEAUTHORIZE_USER_DIALOG, dict, true);
          });
        };
        authorizedUserSubMenu.DropDownItems.Add(deauthorizeUserMenuItem);
      } else {
        var notActivatedMenuItem = new ToolStripMenuItem();
        notActivatedMenuItem.Name = "NotActivated";
        notActivatedMenuItem.Text = "welderix is not activated";
        notActivatedMenuItem.Enabled = false;
        authorizedUserSubMenu.DropDownItems.Add(notActivatedMenuItem);
      }
      authorizedUserSubMenu.Visible = true;
      authorizedUserSubMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Adds the 21 developer submenus, all hidden, in a fixed order. Each one is filled later from
    /// its own key in the developer status response.
    /// </summary>
    private void AddAppStateMenuToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      // CONFIG ITEMS SUBMENU
      appStateConfigurationSubMenu = new ToolStripMenuItem();
      appStateConfigurationSubMenu.Name = "AppStateConfig";
      appStateConfigurationSubMenu.Text = "App configuration";
      appStateConfigurationSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateConfigurationSubMenu);
      // CONFIG ITEMS SUBMENU
      
      // MAC PACKAGE FOLDERS ITEMS SUBMENU
      appStateMacPackageFoldersSubMenu = new ToolStripMenuItem();
      appStateMacPackageFoldersSubMenu.Name = "MacPackageFolders";
      appStateMacPackageFoldersSubMenu.Text = "Mac package folders";
      appStateMacPackageFoldersSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateMacPackageFoldersSubMenu);
      // MAC PACKAGE FOLDERS ITEMS SUBMENU
      
      // MOVE TRACKING ITEMS SUBMENU
      appStateMoveTrackingItemsSubMenu = new ToolStripMenuItem();
      appStateMoveTrackingItemsSubMenu.Name = "MoveTracking";
      appStateMoveTrackingItemsSubMenu.Text = "Move tracking";
      appStateMoveTrackingItemsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateMoveTrackingItemsSubMenu);
      // MOVE TRACKING ITEMS SUBMENU
      
      // Active ITEMS SUBMENU
      appStateActiveItemsMenuSubMenu = new ToolStripMenuItem();
      appStateActiveItemsMenuSubMenu.Name = "ActiveItems";
      appStateActiveItemsMenuSubMenu.Text = "Active Items";
      appStateActiveItemsMenuSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateActiveItemsMenuSubMenu);
      // Active ITEMS SUBMENU
      
      // NOT ALLOWED ITEMS SUBMENU
      appStateNotAllowedItemsSubMenu = new ToolStripMenuItem();
      appStateNotAllowedItemsSubMenu.Name = "NotAllowedItems";
      appStateNotAllowedItemsSubMenu.Text = "Not allowed items";
      appStateNotAllowedItemsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateNotAllowedItemsSubMenu);
      // NOT ALLOWED ITEMS SUBMENU
      
      // WAITING ITEMS SUBMENU
      appStateWaitingItemsSubMenu = new ToolStripMenuItem();
      appStateWaitingItemsSubMenu.Name = "WaitingItems";
      appStateWaitingItemsSubMenu.Text = "Waiting items";
      appStateWaitingItemsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateWaitingItemsSubMenu);
      // WAITING ITEMS SUBMENU
      
      // UPLOADS ITEMS SUBMENU 
      appStateUploadsSubMenu = new ToolStripMenuItem();
      appStateUploadsSubMenu.Name = "Uploads";
      appStateUploadsSubMenu.Text = "Uploads";
      appStateUploadsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateUploadsSubMenu);
      // UPLOADS ITEMS SUBMENU
      
      // DOWNLOADS ITEMS SUBMENU
      appStateDownloadsSubMenu = new ToolStripMenuItem();
      appStateDownloadsSubMenu.Name = "Downloads";
      appStateDownloadsSubMenu.Text = "Downloads";
      appStateDownloadsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateDownloadsSubMenu);
      // DOWNLOADS ITEMS SUBMENU

      // REFRESH JOBS ITEMS SUBMENU
      appStateRefreshJobsSubMenu = new ToolStripMenuItem();
      appStateRefreshJobsSubMenu.Name = "RefreshJobs";
      appStateRefreshJobsSubMenu.Text = "Refresh Jobs";
      appStateRefreshJobsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateRefreshJobsSubMenu);
      // REFRESH JOBS ITEMS SUBMENU

      // COMPLETED REFRESH JOBS ITEMS SUBMENU
      appStateCompletedRefreshJobsSubMenu = new ToolStripMenuItem();
      appStateCompletedRefreshJobsSubMenu.Name = "CompletedRefreshJobs";
      appStateCompletedRefreshJobsSubMenu.Text = "Completed refresh jobs";
      appStateCompletedRefreshJobsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateCompletedRefreshJobsSubMenu);
      // COMPLETED REFRESH JOBS ITEMS SUBMENU

      // REFRESH CHILD OPERATIONS ITEMS SUBMENU
      appStateRefreshChildOperationsSubMenu = new ToolStripMenuItem();
      appStateRefreshChildOperationsSubMenu.Name = "RefreshChildOperations";
      appStateRefreshChildOperationsSubMenu.Text = "Refresh child operations";
      appStateRefreshChildOperationsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateRefreshChildOperationsSubMenu);
      // REFRESH CHILD OPERATIONS ITEMS SUBMENU
      
      // SYNC FOLDERS ITEMS SUBMENU
      appStateProSyncFoldersSubMenu = new ToolStripMenuItem();
      appStateProSyncFoldersSubMenu.Name = "SyncFolders";
      appStateProSyncFoldersSubMenu.Text = "Sync folders";
      appStateProSyncFoldersSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateProSyncFoldersSubMenu);
      // SYNC FOLDERS ITEMS SUBMENU
      
      // SYNC REQUESTS ITEMS SUBMENU
      appStateSyncRequestsSubMenu = new ToolStripMenuItem();
      appStateSyncRequestsSubMenu.Name = "SyncRequests";
      appStateSyncRequestsSubMenu.Text = "Sync requests";
      appStateSyncRequestsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateSyncRequestsSubMenu);
      // SYNC REQUESTS ITEMS SUBMENU
      
      // EXPAND REQUESTS ITEMS SUBMENU
      appStateExpandRequestsSubMenu = new ToolStripMenuItem();
      appStateExpandRequestsSubMenu.Name = "ExpandRequests";
      appStateExpandRequestsSubMenu.Text = "Expand requests";
      appStateExpandRequestsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateExpandRequestsSubMenu);
      // EXPAND REQUESTS ITEMS SUBMENU
      
      // UNSYNC REQUESTS ITEMS SUBMENU
      appStateUnsyncRequestsSubMenu = new ToolStripMenuItem();
      appStateUnsyncRequestsSubMenu.Name = "UnsyncRequests";
      appStateUnsyncRequestsSubMenu.Text = "Unsync requests";
      appStateUnsyncRequestsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateUnsyncRequestsSubMenu);
      // UNSYNC REQUESTS ITEMS SUBMENU
      
      // ENCRYPTION ENTRIES ITEMS SUBMENU
      appStateEncryptionEntriesSubMenu = new ToolStripMenuItem();
      appStateEncryptionEntriesSubMenu.Name = "EncryptionEntries";
      appStateEncryptionEntriesSubMenu.Text = "Encryption entries";
      appStateEncryptionEntriesSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateEncryptionEntriesSubMenu);
      // ENCRYPTION ENTRIES ITEMS SUBMENU
      
      // ENCRYPTION JOBS ITEMS SUBMENU
      appStateEncryptionJobsSubMenu = new ToolStripMenuItem();
      appStateEncryptionJobsSubMenu.Name = "EncryptionJobs";
      appStateEncryptionJobsSubMenu.Text = "Encryption jobs";
      appStateEncryptionJobsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateEncryptionJobsSubMenu);
      // ENCRYPTION JOBS ITEMS SUBMENU
      
      // LIGHTED FOLDERS ITEMS SUBMENU
      appStateLightedFoldersSubMenu = new ToolStripMenuItem();
      appStateLightedFoldersSubMenu.Name = "LightedFolders";
      appStateLightedFoldersSubMenu.Text = "Lighted folders";
      appStateLightedFoldersSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateLightedFoldersSubMenu);
      // LIGHTED FOLDERS ITEMS SUBMENU
      
      // GET BADGE REQUESTS ITEMS SUBMENU
      appStateGetBadgeRequestsSubMenu = new ToolStripMenuItem();
      appStateGetBadgeRequestsSubMenu.Name = "GetBadgeRequests";
      appStateGetBadgeRequestsSubMenu.Text = "Get badge requests";
      appStateGetBadgeRequestsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateGetBadgeRequestsSubMenu);
      // GET BADGE REQUESTS ITEMS SUBMENU
      
      // REFRESH BADGE REQUESTS ITEMS SUBMENU
      appStateRefreshBadgeRequestsSubMenu = new ToolStripMenuItem();
      appStateRefreshBadgeRequestsSubMenu.Name = "RefreshBadgeRequests";
      appStateRefreshBadgeRequestsSubMenu.Text = "Refresh badge requests";
      appStateRefreshBadgeRequestsSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateRefreshBadgeRequestsSubMenu);
      // REFRESH BADGE REQUESTS ITEMS SUBMENU
      
      // FULL ITEMS SUBMENU
      appStateSubMenu = new ToolStripMenuItem();
      appStateSubMenu.Name = "FullAppState";
      appStateSubMenu.Text = "Full app state";
      appStateSubMenu.Visible = false;
      notifyIconContextMenuStrip.Items.Add(appStateSubMenu);
      // FULL ITEMS SUBMENU
    }

    /// <summary>
    /// Maps each response key to its submenu. A missing key leaves that submenu untouched, so it
    /// keeps its earlier rows or stays hidden if it was never filled. The badge-request keys are
    /// "getBadgeRequests" and "refreshBadgeRequests", without the PropertyList suffix the other
    /// keys use.
    /// </summary>
    private void RefreshAppStateMenu(Dictionary<string, object> devResponseDict)
    {
      // CONFIG ITEMS SUBMENU
      var configMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "configurationPropertyList");
      if (configMenuItems != null)
      {
        RefreshAppStateSubMenu(configMenuItems, appStateConfigurationSubMenu);
      }
      // CONFIG ITEMS SUBMENU
      
      // MAC PACKAGE FOLDERS ITEMS SUBMENU
      var macPackageFoldersMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "macPackageFoldersPropertyList");
      if (macPackageFoldersMenuItems != null)
      {
        RefreshAppStateSubMenu(macPackageFoldersMenuItems, appStateMacPackageFoldersSubMenu);
      }
      // MAC PACKAGE FOLDERS ITEMS SUBMENU
      
      // MOVE TRACKING ITEMS SUBMENU
      var moveTrackingMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "moveTrackingPropertyList");
      if (moveTrackingMenuItems != null)
      {
        RefreshAppStateSubMenu(moveTrackingMenuItems, appStateMoveTrackingItemsSubMenu);
      }
      // MOVE TRACKING ITEMS SUBMENU
      
      // ACTIVE ITEMS SUBMENU
      var activeItemsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "activeItemsPropertyList");
      if (activeItemsMenuItems != null)
      {
        RefreshAppStateSubMenu(activeItemsMenuItems, appStateActiveItemsMenuSubMenu);
      }
      // ACTIVE ITEMS SUBMENU
      
      // NOT ALLOWED ITEMS SUBMENU
      var notAllowedItemsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "notAllowedItemsPropertyList");
      if (notAllowedItemsMenuItems != null)
      {
        RefreshAppStateSubMenu(notAllowedItemsMenuItems, appStateNotAllowedItemsSubMenu);
      }
      // NOT ALLOWED ITEMS SUBMENU
      
      // WAITING ITEMS SUBMENU
      var waitingItemsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "waitingItemsPropertyList");
      if (waitingItemsMenuItems != null)
      {
        RefreshAppStateSubMenu(waitingItemsMenuItems, appStateWaitingItemsSubMenu);
      }
      // WAITING ITEMS SUBMENU
      
      // UPLOADS ITEMS SUBMENU
      var uploadsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "uploadsPropertyList");
      if (uploadsMenuItems != null)
      {
        RefreshAppStateSubMenu(uploadsMenuItems, appStateUploadsSubMenu);
      }
      // UPLOADS ITEMS SUBMENU

      // DOWNLOADS ITEMS SUBMENU
      var downloadsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "downloadsPropertyList");
      if (downloadsMenuItems != null)
      {
        RefreshAppStateSubMenu(downloadsMenuItems, appStateDownloadsSubMenu);
      }
      // DOWNLOADS ITEMS SUBMENU

      // REFRESH JOBS ITEMS SUBMENU
      var refreshJobsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "refreshJobsPropertyList");
      if (refreshJobsMenuItems != null)
      {
        RefreshAppStateSubMenu(refreshJobsMenuItems, appStateRefreshJobsSubMenu);
      }
      // REFRESH JOBS ITEMS SUBMENU

      // COMPLETED REFRESH JOBS ITEMS SUBMENU
      var completedRefreshJobsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "completedRefreshJobsPropertyList");
      if (completedRefreshJobsMenuItems != null)
      {
        RefreshAppStateSubMenu(completedRefreshJobsMenuItems, appStateCompletedRefreshJobsSubMenu);
      }
      // COMPLETED REFRESH JOBS ITEMS SUBMENU

      // REFRESH CHILD OPERATIONS SUBMENU
      var refreshChildOperationsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "refreshChildOperationsPropertyList");
      if (refreshChildOperationsMenuItems != null)
      {
        RefreshAppStateSubMenu(refreshChildOperationsMenuItems, appStateRefreshChildOperationsSubMenu);
      }
      // REFRESH CHILD OPERATIONS SUBMENU
      
      // SYNC FOLDERS SUBMENU
      var syncFoldersMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "proSyncFoldersPropertyList");
      if (syncFoldersMenuItems != null)
      {
        RefreshAppStateSubMenu(syncFoldersMenuItems, appStateProSyncFoldersSubMenu);
      }
      // SYNC FOLDERS SUBMENU
      
      // SYNC REQUESTS SUBMENU
      var syncRequestsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "syncRequestsPropertyList");
      if (syncRequestsMenuItems != null)
      {
        RefreshAppStateSubMenu(syncRequestsMenuItems, appStateSyncRequestsSubMenu);
      }
      // SYNC REQUESTS SUBMENU
      
      // EXPAND REQUESTS SUBMENU
      var expandRequestsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "expandRequestsPropertyList");
      if (expandRequestsMenuItems != null)
      {
        RefreshAppStateSubMenu(expandRequestsMenuItems, appStateExpandRequestsSubMenu);
      }
      // EXPAND REQUESTS SUBMENU
      
      // UNSYNC REQUESTS SUBMENU
      var unsyncRequestsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "unsyncRequestsPropertyList");
      if (unsyncRequestsMenuItems != null)
      {
        RefreshAppStateSubMenu(unsyncRequestsMenuItems, appStateUnsyncRequestsSubMenu);
      }
      // UNSYNC REQUESTS SUBMENU
      
      // ENCRYPT ENTRIES SUBMENU
      var encryptEntriesMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "encryptionEntriesPropertyList");
      if (encryptEntriesMenuItems != null)
      {
        RefreshAppStateSubMenu(encryptEntriesMenuItems, appStateEncryptionEntriesSubMenu);
      }
      // ENCRYPT ENTRIES SUBMENU
      
      // ENCRYPT JOBS SUBMENU
      var encryptJobsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "encryptionJobsPropertyList");
      if (encryptJobsMenuItems != null)
      {
        RefreshAppStateSubMenu(encryptJobsMenuItems, appStateEncryptionJobsSubMenu);
      }
      // ENCRYPT JOBS SUBMENU
      
      // LIGHTED FOLDERS SUBMENU
      var lightedFoldersMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "lightedFoldersPropertyList");
      if (lightedFoldersMenuItems != null)
      {
        RefreshAppStateSubMenu(lightedFoldersMenuItems, appStateLightedFoldersSubMenu);
      }
      // LIGHTED FOLDERS SUBMENU
      
      // GET BADGE REQUESTS SUBMENU
      var getBadgeRequestsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "getBadgeRequests");
      if (getBadgeRequestsMenuItems != null)
      {
        RefreshAppStateSubMenu(getBadgeRequestsMenuItems, appStateGetBadgeRequestsSubMenu);
      }
      // GET BADGE REQUESTS SUBMENU
      
      // REFRESH BADGE REQUESTS SUBMENU
      var refreshBadgeRequestsMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "refreshBadgeRequests");
      if (refreshBadgeRequestsMenuItems != null)
      {
        RefreshAppStateSubMenu(refreshBadgeRequestsMenuItems, appStateRefreshBadgeRequestsSubMenu);
      }
      // REFRESH BADGE REQUESTS SUBMENU
      
      // FULL ITEMS SUBMENU
      var fullMenuItems = (ArrayList) GetObjectForKey(devResponseDict, "appStatePropertyList");
      if (fullMenuItems != null)
      {
        RefreshAppStateSubMenu(fullMenuItems, appStateSubMenu);
      }
      // FULL ITEMS SUBMENU
    }

    /// <summary>
    /// Every element must be a string, because the foreach casts each element and throws on
    /// anything else. Each string becomes one row with no click handler, capped at 199 rows plus
    /// "...". The submenu is hidden when the list is empty.
    /// </summary>
    private void RefreshAppStateSubMenu(ArrayList subMenuItems, ToolStripMenuItem subMenu)
    {
      int numSubMenuItems = 0;
      
      subMenu.DropDown.SuspendLayout();
      subMenu.DropDownItems.Clear();
      if (subMenuItems != null)
      {
        foreach (string subMenuItem in subMenuItems)
        {
          if (numSubMenuItems >= MAX_ITEMS_TO_DISPLAY)
          {
            var overflowMenuItem = new ToolStripMenuItem();
            overflowMenuItem.Name = "overflow";
            overflowMenuItem.Text = "...";
            overflowMenuItem.Enabled = false;
            subMenu.DropDownItems.Add(overflowMenuItem);
            break;
          }
          var menuItem = new ToolStripMenuItem();
          menuItem.Name = subMenuItem;
          menuItem.Text = subMenuItem;

          subMenu.DropDownItems.Add(menuItem);
          numSubMenuItems++;
        }
      }
      subMenu.Visible = (numSubMenuItems != 0);
      subMenu.DropDown.ResumeLayout(true);
    }

    /// <summary>
    /// Sends UPDATE_AND_RESTART with no parameters when clicked.
    /// </summary>
    private void AddMajorUpdateItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var restartMenuItem = new ToolStripMenuItem();
      restartMenuItem.Name = "MajorUpdate";
      restartMenuItem.Text = "Update and relaunch";
      restartMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.UPDATE_AND_RESTART, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(restartMenuItem);
    }

    /// <summary>
    /// Requires a name or a path in the folder dictionary. The text uses the name as given, so an
    /// empty name gives "Open  folder". The click sends the captured path to OPEN_WELDERIX_FOLDER,
    /// and the status suffix follows the same rules as the sync-folder rows.
    /// </summary>
    private void AddOpenWelderixFolderItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip, Dictionary<string, object> welderixFolder)
    {
      if (welderixFolder != null) {
        var name = (string) GetObjectForKey(welderixFolder, "name");
        var path = (string) GetObjectForKey(welderixFolder, "path");
        var status = (string) GetObjectForKey(welderixFolder, "status");
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(path)) {
          var openWelderixFolderMenuItem = new ToolStripMenuItem();
          openWelderixFolderMenuItem.Name = "OpenWelderixFolder";
          openWelderixFolderMenuItem.Text = string.Format("Open {0} folder", name);
          openWelderixFolderMenuItem.Click += (sender, e) =>
          {
            ThreadPool.QueueUserWorkItem((state) =>
            {
              var dict = new Dictionary<string, object>();
              dict.Add("path", path);
              odriveappService.SendCommandWithParameters(Commands.OPEN_WELDERIX_FOLDER, dict, true);
            });
          };
          if (string.IsNullOrEmpty(status)) {
            openWelderixFolderMenuItem.Text = openWelderixFolderMenuItem.Text + " [initializing]";
          } else if (status == MOUNT_STATUS_MISSING) {
            openWelderixFolderMenuItem.Text = openWelderixFolderMenuItem.Text + " [missing]";
          } else if (status == MOUNT_STATUS_INVALID) {
            openWelderixFolderMenuItem.Text = openWelderixFolderMenuItem.Text + " [invalid]";
          }
          notifyIconContextMenuStrip.Items.Add(openWelderixFolderMenuItem);
        }
      }
    }

    /// <summary>
    /// Sends MANAGE_LINKS when clicked.
    /// </summary>
    private void AddManageLinksItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var manageLinksMenuItem = new ToolStripMenuItem();
      manageLinksMenuItem.Name = "ManageLinks";
      manageLinksMenuItem.Text = "Manage storage";
      manageLinksMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.MANAGE_LINKS, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(manageLinksMenuItem);
    }

    /// <summary>
    /// Sends OPEN_USAGE_GUIDE when clicked.
    /// </summary>
    private void AddUsageGuideItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var usageGuideMenuItem = new ToolStripMenuItem();
      usageGuideMenuItem.Name = "UsageGuide";
      usageGuideMenuItem.Text = "Usage guide";
      usageGuideMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.OPEN_USAGE_GUIDE, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(usageGuideMenuItem);
    }

    /// <summary>
    /// Sends FORUM_ANNOUNCEMENT when clicked.
    /// </summary>
    private void AddForumAnnouncementsItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var forumAnnouncementsMenuItem = new ToolStripMenuItem();
      forumAnnouncementsMenuItem.Name = "ForumAnnouncements";
      forumAnnouncementsMenuItem.Text = "Announcements";
      forumAnnouncementsMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.FORUM_ANNOUNCEMENT, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(forumAnnouncementsMenuItem);
    }

    /// <summary>
    /// Disabled label with no action, shown in place of the upgrade items.
    /// </summary>
    private void AddPremiumAccountItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var premiumAccountMenuItem = new ToolStripMenuItem();
      premiumAccountMenuItem.Name = "PremiumAccount";
      premiumAccountMenuItem.Text = "Premium account";
      premiumAccountMenuItem.Enabled = false;
      notifyIconContextMenuStrip.Items.Add(premiumAccountMenuItem);
    }

    /// <summary>
    /// Sends PURCHASE_PREMIUM when clicked.
    /// </summary>
    private void AddUpgradeAccountItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var upgradeAccountMenuItem = new ToolStripMenuItem();
      upgradeAccountMenuItem.Name = "UpgradeAccount";
      upgradeAccountMenuItem.Text = "Upgrade your account";
      upgradeAccountMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.PURCHASE_PREMIUM, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(upgradeAccountMenuItem);
    }

    /// <summary>
    /// Sends REFRESH_POLICY when clicked.
    /// </summary>
    private void AddRefreshSubscriptionsItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var refreshSubscriptionsMenuItem = new ToolStripMenuItem();
      refreshSubscriptionsMenuItem.Name = "RefreshSubscriptions";
      refreshSubscriptionsMenuItem.Text = "Refresh subscriptions";
      refreshSubscriptionsMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.REFRESH_POLICY, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(refreshSubscriptionsMenuItem);
    }

    /// <summary>
    /// Offered only for a folder whose status is Active. Unlike the Open item, the command carries
    /// no parameters.
    /// </summary>
    private void AddMoveWelderixFolderItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip, Dictionary<string, object> welderixFolder)
    {
      if (welderixFolder != null) {
        var name = (string) GetObjectForKey(welderixFolder, "name");
        var path = (string) GetObjectForKey(welderixFolder, "path");
        var status = (string) GetObjectForKey(welderixFolder, "status");
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(path)) {
          if (!string.IsNullOrEmpty(status) && status == MOUNT_STATUS_ACTIVE) {
            var moveWelderixFolderMenuItem = new ToolStripMenuItem();
            moveWelderixFolderMenuItem.Name = "MoveWelderixFolder";
            moveWelderixFolderMenuItem.Text = string.Format("Move {0} folder", name);
            moveWelderixFolderMenuItem.Click += (sender, e) =>
            {
              ThreadPool.QueueUserWorkItem((state) =>
              {
                odriveappService.SendCommandWithParameters(Commands.MOVE_WELDERIX_FOLDER, null, true);
              });
            };
            notifyIconContextMenuStrip.Items.Add(moveWelderixFolderMenuItem);
          }
        }
      }
    }

    /// <summary>
    /// Sends LOGIN when clicked; shown only for an activated install without a session.
    /// </summary>
    private void AddSignInItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var loginMenuItem = new ToolStripMenuItem();
      loginMenuItem.Name = "SignIn";
      loginMenuItem.Text = "Sign in";
      loginMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.LOGIN, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(loginMenuItem);
    }

    /// <summary>
    /// Sends RENDER_SETUP_WELDERIX_UI when clicked; shown only for an install that is not activated
    /// and has no session.
    /// </summary>
    private void AddSetupWelderixItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var setupWelderixMenuItem = new ToolStripMenuItem();
      setupWelderixMenuItem.Name = "SetupWelderix";
      setupWelderixMenuItem.Text = "Set up welderix";
      setupWelderixMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.RENDER_SETUP_WELDERIX_UI, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(setupWelderixMenuItem);
    }

    /// <summary>
    /// Disabled label showing the version string from the status response.
    /// </summary>
    private void AddProductVersionItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip, string productVersion)
    {
      var productVersionMenuItem = new ToolStripMenuItem();
      productVersionMenuItem.Name = "ProductVersion";
      productVersionMenuItem.Text = productVersion;
      productVersionMenuItem.Enabled = false;
      notifyIconContextMenuStrip.Items.Add(productVersionMenuItem);
    }

    /// <summary>
    /// Sends CREATE_DETAILED_WELDERIX_STATUS when clicked.
    /// </summary>
    private void AddDetailedWelderixStatusItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var detailedWelderixStatusMenuItem = new ToolStripMenuItem();
      detailedWelderixStatusMenuItem.Name = "DetailedWelderixStatus";
      detailedWelderixStatusMenuItem.Text = "Detailed welderix status";
      detailedWelderixStatusMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.CREATE_DETAILED_WELDERIX_STATUS, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(detailedWelderixStatusMenuItem);
    }

    /// <summary>
    /// Sends RENDER_SEND_DIAGNOSTICS_DIALOG when clicked.
    /// </summary>
    private void AddSendDiagnosticsItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var sendDiagnosticsMenuItem = new ToolStripMenuItem();
      sendDiagnosticsMenuItem.Name = "SendDiagnostics";
      sendDiagnosticsMenuItem.Text = "Send diagnostics";
      sendDiagnosticsMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.RENDER_SEND_DIAGNOSTICS_DIALOG, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(sendDiagnosticsMenuItem);
    }

    /// <summary>
    /// Paints a 20x20 transparent bitmap from filled rectangles, each fill drawing over the earlier
    /// ones. Example: the 16x13 outline rectangle at (2,4) is covered by the 14x11 face at (3,5),
    /// leaving a one-pixel border, and the later fills paint on top of the face. The brushes and
    /// the Graphics are disposed; the bitmap is returned to the caller.
    /// </summary>
    private static Bitmap CreateChatAgentMenuIcon()
    {
      Bitmap icon = new Bitmap(20, 20);
      using (Graphics g = Graphics.FromImage(icon))
      {
        g.Clear(Color.Transparent);

        using (SolidBrush outline = new SolidBrush(Color.FromArgb(8, 20, 36)))
        using (SolidBrush face = new SolidBrush(Color.FromArgb(246, 250, 255)))
        using (SolidBrush visor = new SolidBrush(Color.FromArgb(18, 48, 78)))
        using (SolidBrush eye = new SolidBrush(Color.FromArgb(180, 255, 70)))
        using (SolidBrush mouth = new SolidBrush(Color.FromArgb(255, 187, 82)))
        using (SolidBrush antenna = new SolidBrush(Color.FromArgb(255, 93, 93)))
        {
          g.FillRectangle(antenna, 8, 0, 4, 2);
          g.FillRectangle(outline, 9, 2, 2, 2);
          g.FillRectangle(outline, 2, 4, 16, 13);
          g.FillRectangle(face, 3, 5, 14, 11);
          g.FillRectangle(outline, 1, 9, 1, 3);
          g.FillRectangle(outline, 18, 9, 1, 3);
          g.FillRectangle(visor, 4, 8, 12, 4);
          g.FillRectangle(eye, 5, 9, 2, 2);
          g.FillRectangle(eye, 13, 9, 2, 2);
          g.FillRectangle(mouth, 9, 10, 2, 1);
          g.FillRectangle(outline, 8, 13, 4, 1);
        }
      }
      return icon;
    }

    /// <summary>
    /// Bold item at the top of the menu, using the shared icon scaled to fit. The click first calls
    /// AllowSetForegroundWindow on the clicking thread, giving every process the right to take the
    /// foreground, and then sends CHAT_WITH_AGENT from a pool thread.
    /// </summary>
    private void AddChatWithAgentItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var agentMenuItem = new ToolStripMenuItem();
      agentMenuItem.Name = "ChatWithAgent";
      agentMenuItem.Text = "Ask Welderix";
      agentMenuItem.Image = CHAT_AGENT_MENU_ICON;
      agentMenuItem.ImageScaling = ToolStripItemImageScaling.SizeToFit;
      agentMenuItem.Font = new Font(agentMenuItem.Font, FontStyle.Bold);
      agentMenuItem.Click += (sender, e) =>
      {
        AllowSetForegroundWindow(ASFW_ANY);
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.CHAT_WITH_AGENT, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(agentMenuItem);
    }

    /// <summary>
    /// Unlike the other actions, this one runs directly in the click handler: QUIT is sent first,
    /// and Application.Exit runs only after that call returns.
    /// </summary>
    private void AddExitItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var closeMenuItem = new ToolStripMenuItem();
      closeMenuItem.Name = "CloseMenuItem";
      closeMenuItem.Text = "Exit welderix";
      closeMenuItem.Click += (sender, e) => 
      {
        odriveappService.SendCommandWithParameters(Commands.QUIT, null, true);
        Application.Exit();
      };
      notifyIconContextMenuStrip.Items.Add(closeMenuItem);
    }

    /// <summary>
    /// Developer-only item that sends RENDER_BG_SYNC_PREFERENCES.
    /// </summary>
    private void AddBGSyncPrefsItemToMainMenu(welderixNotifyIconContextMenuStrip notifyIconContextMenuStrip)
    {
      var bgSyncPrefsMenuItem = new ToolStripMenuItem();
      bgSyncPrefsMenuItem.Name = "SyncPreferences";
      bgSyncPrefsMenuItem.Text = "Sync Preferences";
      bgSyncPrefsMenuItem.Click += (sender, e) =>
      {
        ThreadPool.QueueUserWorkItem((state) =>
        {
          odriveappService.SendCommandWithParameters(Commands.RENDER_BG_SYNC_PREFERENCES, null, true);
        });
      };
      notifyIconContextMenuStrip.Items.Add(bgSyncPrefsMenuItem);
    }

    /// <summary>
    /// Acts only on a non-empty identifier that differs from the last recognised one. Unknown
    /// identifiers are ignored and not recorded. While the spinner runs, the static-icon cases only
    /// record the identifier, and RunAnimation sets the icon and stops on its next tick. Example:
    /// syncing followed by signedIn records signedIn, and within 125 ms the spinner shows the white
    /// or black icon and clears its timer.
    /// </summary>
    private void RefreshIcon() 
    {
      var systemStatusIconResponseDict = odriveappService.SendCommandWithParameters(Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER, null, false);
      if (systemStatusIconResponseDict != null)
      {
        var notifyIconIconIdentifier = (string) GetObjectForKey(systemStatusIconResponseDict, "iconIdentifier");
        if (!string.IsNullOrEmpty(notifyIconIconIdentifier) && notifyIconIconIdentifier != currentNotifyIconIconIdentifier) 
        {
          if (notifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SIGNED_IN)
          {
            currentNotifyIconIconIdentifier = notifyIconIconIdentifier;
            if (animationTimer == null) 
            {
              // The icon is set through uiTaskFactory and not waited on.
              uiTaskFactory.StartNew(() => notifyIcon.Icon = isWindows10 ? Properties.Resources.odrivewhite : Properties.Resources.odriveblack);
            }
          }
          else if (notifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SYNCING || notifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_BACKING_UP)
          {
            currentNotifyIconIconIdentifier = notifyIconIconIdentifier;
            // When the spinner is already running, a switch between syncing and backing up only
            // changes the identifier, and the next tick draws the other colour from the current
            // frame onward.
            if (animationTimer == null) 
            {
              AnimateIcon();
            }
          }
          else if (notifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SIGNED_OUT)
          {
            currentNotifyIconIconIdentifier = notifyIconIconIdentifier;
            if (animationTimer == null) 
            {
              uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.odrivegrey);
            }
          }
        }
      }
    }

    /// <summary>
    /// Starts the spinner at frame 1 with a 125 ms period. With 16 frames, one turn takes 2
    /// seconds. The first frame is drawn at once because the due time is 0.
    /// </summary>
    private void AnimateIcon()
    {
      if (animationTimer == null) 
      {
        animationIconNum = 1;
        animationTimer = new Timer(RunAnimation, null, 0, 125);
      }
    }

    /// <summary>
    /// Each tick either ends the animation, when the identifier now names a static state, or draws
    /// the current frame in the colour for its state and advances the counter. TryEnter skips a
    /// tick that overlaps another tick or a concurrent stop.
    /// </summary>
    private void RunAnimation(object state) 
    {
      if (Monitor.TryEnter(runAnimationLock))
      {
        try
        {
          // The static icon is queued first; then the timer is suspended and set to null inside
          // this lock. RefreshIcon then sees null and sets static icons itself again.
          if (currentNotifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SIGNED_OUT)
          {
            uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.odrivegrey);
            animationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            animationTimer = null;
            return;
          }
          if (currentNotifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SIGNED_IN)
          {
            uiTaskFactory.StartNew(() => notifyIcon.Icon = isWindows10 ? Properties.Resources.odrivewhite : Properties.Resources.odriveblack);
            animationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            animationTimer = null;
            return;
          }
          // Wrap-around: after frame 16 the counter is 17, so the next tick resets it to 1 before
          // drawing, and frames cycle from 1 to 16.
          if (animationIconNum >= 17)
          {
            animationIconNum = 1;
          }
          if (currentNotifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_BACKING_UP)
          {
            SetBackingUpAnimationIcon();
          }
          else if (currentNotifyIconIconIdentifier == NOTIFY_ICON_IDENTIFIER_SYNCING)
          {
            SetSyncingAnimationIcon();
          }
          animationIconNum = animationIconNum + 1;
        }
        finally
        {
          Monitor.Exit(runAnimationLock);
        }
      }
    }

    /// <summary>
    /// Maps frames 1 to 16 to the black spinner images. Each assignment is started through
    /// uiTaskFactory and not waited on. Any other counter value sets nothing.
    /// </summary>
    private void SetBackingUpAnimationIcon()
    {
      if (animationIconNum == 1)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner01);
      }
      if (animationIconNum == 2)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner02);
      }
      if (animationIconNum == 3)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner03);
      }
      if (animationIconNum == 4)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner04);
      }
      if (animationIconNum == 5)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner05);
      }
      if (animationIconNum == 6)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner06);
      }
      if (animationIconNum == 7)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner07);
      }
      if (animationIconNum == 8)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner08);
      }
      if (animationIconNum == 9)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner09);
      }
      if (animationIconNum == 10)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner10);
      }
      if (animationIconNum == 11)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner11);
      }
      if (animationIconNum == 12)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner12);
      }
      if (animationIconNum == 13)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner13);
      }
      if (animationIconNum == 14)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner14);
      }
      if (animationIconNum == 15)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner15);
      }
      if (animationIconNum == 16)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.blackspinner16);
      }
    }

    /// <summary>
    /// Maps frames 1 to 16 to the pink spinner images for the syncing state, with the same rules as
    /// the backing-up version.
    /// </summary>
    private void SetSyncingAnimationIcon()
    {
      if (animationIconNum == 1)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner01);
      }
      if (animationIconNum == 2)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner02);
      }
      if (animationIconNum == 3)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner03);
      }
      if (animationIconNum == 4)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner04);
      }
      if (animationIconNum == 5)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner05);
      }
      if (animationIconNum == 6)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner06);
      }
      if (animationIconNum == 7)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner07);
      }
      if (animationIconNum == 8)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner08);
      }
      if (animationIconNum == 9)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner09);
      }
      if (animationIconNum == 10)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner10);
      }
      if (animationIconNum == 11)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner11);
      }
      if (animationIconNum == 12)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner12);
      }
      if (animationIconNum == 13)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner13);
      }
      if (animationIconNum == 14)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner14);
      }
      if (animationIconNum == 15)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner15);
      }
      if (animationIconNum == 16)
      {
        uiTaskFactory.StartNew(() => notifyIcon.Icon = Properties.Resources.pinkspinner16);
      }
    }

    /// <summary>
    /// Event-handler-shaped routine with the same two steps as the Exit item: send QUIT, then call
    /// Application.Exit.
    /// </summary>
    private void Quit(object sender, EventArgs e) 
    {
      odriveappService.SendCommandWithParameters(Commands.QUIT, null, true);
      Application.Exit();
    }

    /// <summary>
    /// Returns null for a null dictionary, a null key or a missing key, and otherwise the stored
    /// value, which may itself be null. The caller's cast decides what follows: reference-type and
    /// nullable casts accept null, while unboxing null to bool throws.
    /// </summary>
    private object GetObjectForKey(Dictionary<string, object> responseDict, string key) 
    {
      if (responseDict != null && key != null) {
        object result;
        // TryGetValue avoids the KeyNotFoundException that the indexer would throw for a missing
        // key.
        if (!responseDict.TryGetValue(key, out result)) return null;
        return result;
      }
      return null;
    }
  }
}
