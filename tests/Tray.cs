using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

// Every test starts its own copy of the program, and the program keeps its icon in one static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace welderix.Tests
{
  /// <summary>
  /// Plays the agent service on a loopback port: answers the three status requests from what the
  /// test sets, and records every command it receives.
  /// </summary>
  sealed class Agent : IDisposable
  {
    public volatile Dictionary<string, object> Status = Tray.BaseStatus();
    public volatile object Dev;
    public volatile string Icon = "";
    public readonly List<KeyValuePair<Commands, Dictionary<string, object>>> Received = new List<KeyValuePair<Commands, Dictionary<string, object>>>();
    public readonly int Port;
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

    public Agent()
    {
      listener.Start();
      Port = ((IPEndPoint) listener.LocalEndpoint).Port;
      new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
      try
      {
        while (true)
        {
          using (var client = listener.AcceptTcpClient())
          {
            var stream = client.GetStream();
            var message = serializer.Deserialize<Dictionary<string, object>>(new StreamReader(stream).ReadLine());
            var command = (Commands) (int) message["command"];
            lock (Received)
            {
              Received.Add(new KeyValuePair<Commands, Dictionary<string, object>>(command, message["parameters"] as Dictionary<string, object>));
            }
            object reply = command == Commands.GET_SYSTEM_STATUS_ITEMS ? Status
              : command == Commands.GET_DEV_SYSTEM_STATUS_ITEMS ? Dev
              : command == Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER ? new { iconIdentifier = Icon } : null;
            if (reply != null)
            {
              var writer = new StreamWriter(stream);
              writer.WriteLine(serializer.Serialize(reply));
              writer.Flush();
            }
          }
        }
      }
      catch (Exception)
      {
        // The listener was stopped.
      }
    }

    public int Count(Commands command)
    {
      lock (Received)
      {
        return Received.Count(r => r.Key == command);
      }
    }

    /// <summary>
    /// The parameters of the first such command to arrive within five seconds.
    /// </summary>
    public Dictionary<string, object> WaitFor(Commands command)
    {
      Assert.True(Tray.Eventually(() => Count(command) > 0), command + " never arrived");
      lock (Received)
      {
        return Received.First(r => r.Key == command).Value;
      }
    }

    public void Dispose()
    {
      listener.Stop();
    }
  }

  /// <summary>
  /// The program started through its own Main on a UI thread, against an Agent.
  /// </summary>
  sealed class Tray : IDisposable
  {
    public readonly Agent Agent = new Agent();
    public readonly int UIPort = FreePort();
    public readonly Task Ended;
    public readonly NotifyIcon NotifyIcon;
    readonly TaskFactory uiTaskFactory;

    public Tray(Action<Dictionary<string, object>> status = null, object dev = null)
    {
      status?.Invoke(Agent.Status);
      Agent.Dev = dev;
      Program.notifyIcon = null;
      var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      Ended = OnUIThread(() => main.Invoke(null, new object[] { new[] { Agent.Port.ToString(), UIPort.ToString() } }));
      Assert.True(Eventually(() => Program.notifyIcon != null));
      NotifyIcon = (NotifyIcon) Field(Program.notifyIcon, "notifyIcon");
      uiTaskFactory = (TaskFactory) Field(Program.notifyIcon, "uiTaskFactory");
    }

    // Mono's WindowsFormsSynchronizationContext posts to the thread that first made a control,
    // so every test's program and controls run on this one thread, one after another.
    static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

    static Tray()
    {
      var thread = new Thread(() =>
      {
        foreach (var work in uiWork.GetConsumingEnumerable())
        {
          work();
        }
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start();
    }

    public static Task OnUIThread(Action work)
    {
      var done = new TaskCompletionSource<bool>();
      uiWork.Add(() =>
      {
        try
        {
          work();
          done.SetResult(true);
        }
        catch (Exception e)
        {
          done.SetException(e);
        }
      });
      return done.Task;
    }

    public static Dictionary<string, object> BaseStatus()
    {
      return new Dictionary<string, object>
      {
        { "isProd", true }, { "isActivated", true }, { "hasSession", true }, { "syncEnabled", true },
        { "remoteScanEnabled", true }, { "majorUpdateAvailable", false }, { "validPremiumSubscription", false },
        { "oxygenMcpChatMenuEnabled", false }, { "timeTillNextBackup", "Next backup in 1 hour" },
        { "lastBackupTime", "never" }, { "authorizedEmail", "a@b.c" }, { "authorizedAccountSourceType", "welderix" },
        { "placeholderThreshold", "small" }, { "autoUnsyncThreshold", "day" }, { "xlFileThreshold", "large" },
        { "autoTrashThreshold", "hour" }, { "downloadThrottlingThreshold", "normal" },
        { "uploadThrottlingThreshold", "limited" }, { "productVersion", "welderix 1.0" },
        { "welderixFolder", new { name = "welderix", path = "/w", status = "Active" } },
        { "proSyncFolders", new object[0] }, { "syncRequests", new object[0] }, { "expandRequests", new object[0] },
        { "refreshChildOperations", new object[0] }, { "uploads", new object[0] }, { "downloads", new object[0] },
        { "trashItems", new object[0] }, { "waitingItems", new object[0] }, { "notAllowedItems", new object[0] },
        { "backupJobs", new object[0] },
      };
    }

    public static bool Eventually(Func<bool> condition)
    {
      for (int i = 0; i < 100 && !condition(); i++)
      {
        Thread.Sleep(50);
      }
      return condition();
    }

    static int FreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    /// <summary>
    /// Whether the icon showing is the placeholder given: each is one colour, so one pixel tells.
    /// </summary>
    public bool Shows(System.Drawing.Icon expected)
    {
      return NotifyIcon.Icon.ToBitmap().GetPixel(8, 8) == expected.ToBitmap().GetPixel(8, 8);
    }

    static object Field(object owner, string name)
    {
      return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public T OnUI<T>(Func<T> work)
    {
      return uiTaskFactory.StartNew(work).Result;
    }

    /// <summary>
    /// Clicks the icon as the user does and returns the menu it opened.
    /// </summary>
    public ContextMenuStrip Open()
    {
      return OnUI(OpenOnUI);
    }

    ContextMenuStrip OpenOnUI()
    {
      typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(NotifyIcon, new object[] { EventArgs.Empty });
      return NotifyIcon.ContextMenuStrip;
    }

    /// <summary>
    /// The first item with that name at any depth of the menu, which is opened again when the last
    /// click closed it. Call it on the UI thread.
    /// </summary>
    ToolStripItem Find(string name)
    {
      return All((NotifyIcon.ContextMenuStrip ?? OpenOnUI()).Items).First(i => i.Name == name);
    }

    // Mono's ToolStripItemCollection.Find does not look into submenus.
    static IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
    {
      return items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem ? All(((ToolStripDropDownItem) i).DropDownItems) : new ToolStripItem[0]));
    }

    public bool Has(string name)
    {
      return OnUI(() => All(NotifyIcon.ContextMenuStrip.Items).Any(i => i.Name == name));
    }

    public ToolStripItem Item(string name)
    {
      return OnUI(() => Find(name));
    }

    public string[] Texts(string subMenu)
    {
      return OnUI(() => ((ToolStripMenuItem) Find(subMenu)).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
    }

    public Dictionary<string, object> Click(string name, Commands expected)
    {
      OnUI(() => { Find(name).PerformClick(); return 0; });
      return Agent.WaitFor(expected);
    }

    public void Dispose()
    {
      if (!Ended.IsCompleted)
      {
        OnUI(() => { Application.ExitThread(); return 0; });
        Ended.Wait(5000);
      }
      Agent.Dispose();
    }
  }
}
