using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace welderix
{
  /// <summary>
  /// Takes the user notifications that the agent service sends: one connection for each, carrying
  /// one JSON line {"title": ..., "message": ...}.
  /// </summary>
  internal class UIServer
  {
    private UIController uiController;
    private TaskFactory uiTaskFactory;
    private TcpListener listener;

    public UIServer(UIController uiController, TaskFactory uiTaskFactory, int port)
    {
      this.uiController = uiController;
      this.uiTaskFactory = uiTaskFactory;
      // Loopback only, as AppService talks to the agent service.
      listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
      listener.Start();
      // A background thread, so that it never keeps the process alive after the message loop ends.
      var thread = new Thread(Listen);
      thread.IsBackground = true;
      thread.Start();
    }

    private void Listen()
    {
      while (true)
      {
        try
        {
          using (TcpClient client = listener.AcceptTcpClient())
          {
            string line = new StreamReader(client.GetStream()).ReadLine();
            var notification = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(line);
            var title = (string) notification["title"];
            var message = (string) notification["message"];
            // The balloon is a window, so it is shown from the UI thread, whose message loop runs
            // it.
            uiTaskFactory.StartNew(() => uiController.DeliverUserNotification(title, message));
          }
        }
        catch (Exception)
        {
          // A bad connection or line is dropped; the next notification may be fine.
        }
      }
    }
  }
}
