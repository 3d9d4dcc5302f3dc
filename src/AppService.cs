/*
 * Sends one command with its parameters to a local server as a single JSON line over a fresh TCP
 * connection, and optionally reads back one JSON line as the reply. Each call opens and closes its
 * own connection, so calls share nothing but the port. Any failure is swallowed and reported only
 * as a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Web.Script.Serialization;

namespace welderix
{
  internal class AppService
  {
    private int odriveappUIServerPort;

    public AppService(int odriveappUIServerPort)
    {
      this.odriveappUIServerPort = odriveappUIServerPort;
    }

    public Dictionary<string, object> /*or null if (oneWay)*/ SendCommandWithParameters(Commands command, Dictionary<string, object> parameters, bool oneWay)
    {
      TcpClient client = null;
      try
      {
        // Connects to the loopback address only, on the port given at construction.
        client = new TcpClient("127.0.0.1", odriveappUIServerPort);
        NetworkStream stream = client.GetStream();
        StreamWriter writer = new StreamWriter(stream);
        // AutoFlush makes WriteLine send the line right away; without it the request could sit in
        // the buffer while the reader below waits for a reply that never comes.
        writer.AutoFlush = true;
        Dictionary<string, object> messageObj =
          new Dictionary<string, object>
            {
              { "command", command },
              { "parameters", parameters }
            };
        JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
        writer.WriteLine(jsSerializer.Serialize(messageObj));

        if (!oneWay)
        {
          StreamReader reader = new StreamReader(stream);
          // The reply must be one newline-terminated JSON line, read from the same stream the
          // request was written to.
          string replyLine = reader.ReadLine();
          Dictionary<string, object> replyObj = jsSerializer.Deserialize<Dictionary<string, object>>(replyLine);
          return replyObj;
        }
      }
      catch (Exception)
      {
        // On error, there's nobody we can really notify.
      }
      finally
      {
        // The finally block also runs after the return above, so the connection is closed once the
        // reply has been read.
        if (client != null)
        {
          client.Close();
        }
      }
      
      // oneWay or error
      return null;
    }
  }
}
