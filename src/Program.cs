using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace welderix
{
  static class Program
  {
    /// <summary>
    /// The icon of the running program, kept where the end of Main and the tests can reach it.
    /// </summary>
    internal static welderixNotifyIcon notifyIcon;

    /// <summary>
    /// args[0] is the agent service's port, args[1] the port on which the agent service delivers
    /// user notifications.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      // The icon's timers hand menu work to the UI thread through this context, so it is in
      // place before the icon starts them.
      SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      var uiTaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
      var odriveappService = new AppService(int.Parse(args[0]));
      notifyIcon = new welderixNotifyIcon(odriveappService, uiTaskFactory);
      var uiController = new UIController(odriveappService, uiTaskFactory, notifyIcon);
      new UIServer(uiController, uiTaskFactory, int.Parse(args[1])).Start();

      // Runs until the Exit item calls Application.Exit.
      Application.Run();
      notifyIcon.StopNotifyIconRefresher();
      notifyIcon.RemoveIcon();
    }
  }
}
