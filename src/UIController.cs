/*
 * Keeps the service, a UI task factory and the tray icon; user notifications are handed straight
 * to the icon.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace welderix
{
  internal class UIController
  {
    private AppService odriveappService;
    private TaskFactory uiTaskFactory;
    private welderixNotifyIcon notifyIcon;

    public UIController(AppService odriveappService, TaskFactory uiTaskFactory, welderixNotifyIcon notifyIcon)
    {
      this.odriveappService = odriveappService;
      this.uiTaskFactory = uiTaskFactory;
      this.notifyIcon = notifyIcon;
    }

    public void DeliverUserNotification(string title, string message)
    {
      notifyIcon.DeliverUserNotification(title, message);
    }
  }
}
