// Stand-in for the welderix agent service, which can't be had here. It answers the tray client's
// status requests from a state file, applies the commands that change that state, and prints
// every command it receives. The commands that open the agent service's own windows (dialogs,
// links, sign in, purchase) are only printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;

namespace welderix
{
  static class Agent
  {
    private static JavaScriptSerializer serializer = new JavaScriptSerializer();
    private static Dictionary<string, object> state;

    /// <summary>
    /// args[0] is the port to listen on, args[1] the state file, shaped as the status reply with
    /// the dev reply under "dev".
    /// </summary>
    static void Main(string[] args)
    {
      state = serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(args[1]));
      var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
      listener.Start();
      while (true)
      {
        using (TcpClient client = listener.AcceptTcpClient())
        {
          var stream = client.GetStream();
          var message = serializer.Deserialize<Dictionary<string, object>>(new StreamReader(stream).ReadLine());
          var command = (Commands) (int) message["command"];
          var parameters = message["parameters"] as Dictionary<string, object>;
          Console.WriteLine("{0} {1}", command, serializer.Serialize(parameters));
          object reply = Apply(command, parameters);
          if (reply != null)
          {
            var writer = new StreamWriter(stream);
            writer.WriteLine(serializer.Serialize(reply));
            writer.Flush();
          }
          if (command == Commands.QUIT)
          {
            return;
          }
        }
      }
    }

    /// <summary>
    /// Returns the reply for a status request, or null for a one-way command.
    /// </summary>
    private static object Apply(Commands command, Dictionary<string, object> parameters)
    {
      switch (command)
      {
        case Commands.GET_SYSTEM_STATUS_ITEMS:
          return state;
        case Commands.GET_DEV_SYSTEM_STATUS_ITEMS:
          return state["dev"];
        case Commands.GET_SYSTEM_STATUS_ICON_IDENTIFIER:
          return new Dictionary<string, object> { { "iconIdentifier", IconIdentifier() } };
        case Commands.START_SYNC:
        case Commands.STOP_SYNC:
          state["syncEnabled"] = (command == Commands.START_SYNC);
          break;
        case Commands.START_REMOTE_SCAN:
        case Commands.STOP_REMOTE_SCAN:
          state["remoteScanEnabled"] = (command == Commands.START_REMOTE_SCAN);
          break;
        case Commands.START_BACKUP_JOBS:
        case Commands.STOP_BACKUP_JOBS:
          foreach (Dictionary<string, object> job in (ArrayList) state["backupJobs"])
          {
            job["processing"] = (command == Commands.START_BACKUP_JOBS);
          }
          break;
        case Commands.SET_PLACEHOLDER_THRESHOLD:
          state["placeholderThreshold"] = parameters["threshold"];
          break;
        case Commands.SET_XL_FILE_THRESHOLD:
          state["xlFileThreshold"] = parameters["threshold"];
          break;
        case Commands.SET_AUTO_TRASH_THRESHOLD:
          state["autoTrashThreshold"] = parameters["threshold"];
          break;
        case Commands.SET_DOWNLOAD_THROTTLING_THRESHOLD:
          state["downloadThrottlingThreshold"] = parameters["threshold"];
          break;
        case Commands.SET_UPLOAD_THROTTLING_THRESHOLD:
          state["uploadThrottlingThreshold"] = parameters["threshold"];
          break;
      }
      return null;
    }

    private static string IconIdentifier()
    {
      if (!(bool) state["hasSession"])
      {
        return "signedOut";
      }
      foreach (var list in new[] { "syncRequests", "expandRequests", "refreshChildOperations" })
      {
        if (((ArrayList) state[list]).Count > 0)
        {
          return "syncing";
        }
      }
      foreach (Dictionary<string, object> job in (ArrayList) state["backupJobs"])
      {
        if ((bool) job["processing"])
        {
          return "backingUp";
        }
      }
      return "signedIn";
    }
  }
}
