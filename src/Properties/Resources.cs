/*
 * Loads the tray's art from resources embedded in the assembly. Each property passes a file name
 * to Open, which looks up the stream under the welderix.Resources. prefix, and wraps that stream
 * in a new Icon or, for the badge, an Image. Nothing is cached, so every read reopens the resource
 * and builds a new object. Each spinner colour has sixteen frames, numbered 01 to 16.
 */
using System.Drawing;
using System.IO;

namespace welderix.Properties
{
  /// <summary>
  /// The tray's art, read from the files embedded from Resources/. Each read makes a new object,
  /// so a caller may keep or dispose what it gets.
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// Tests expect this grey icon at start and while the agent reports signedOut.
    /// </summary>
    internal static Icon odrivegrey => new Icon(Open("odrivegrey.ico"));
    internal static Icon odriveblack => new Icon(Open("odriveblack.ico"));
    internal static Icon odrivewhite => new Icon(Open("odrivewhite.ico"));
    /// <summary>
    /// Tests expect frame 01 of the black set while the agent reports backingUp, and frame 01 of
    /// the pink set while it reports syncing.
    /// </summary>
    internal static Icon blackspinner01 => new Icon(Open("blackspinner01.ico"));
    internal static Icon blackspinner02 => new Icon(Open("blackspinner02.ico"));
    internal static Icon blackspinner03 => new Icon(Open("blackspinner03.ico"));
    internal static Icon blackspinner04 => new Icon(Open("blackspinner04.ico"));
    internal static Icon blackspinner05 => new Icon(Open("blackspinner05.ico"));
    internal static Icon blackspinner06 => new Icon(Open("blackspinner06.ico"));
    internal static Icon blackspinner07 => new Icon(Open("blackspinner07.ico"));
    internal static Icon blackspinner08 => new Icon(Open("blackspinner08.ico"));
    internal static Icon blackspinner09 => new Icon(Open("blackspinner09.ico"));
    internal static Icon blackspinner10 => new Icon(Open("blackspinner10.ico"));
    internal static Icon blackspinner11 => new Icon(Open("blackspinner11.ico"));
    internal static Icon blackspinner12 => new Icon(Open("blackspinner12.ico"));
    internal static Icon blackspinner13 => new Icon(Open("blackspinner13.ico"));
    internal static Icon blackspinner14 => new Icon(Open("blackspinner14.ico"));
    internal static Icon blackspinner15 => new Icon(Open("blackspinner15.ico"));
    internal static Icon blackspinner16 => new Icon(Open("blackspinner16.ico"));
    internal static Icon pinkspinner01 => new Icon(Open("pinkspinner01.ico"));
    internal static Icon pinkspinner02 => new Icon(Open("pinkspinner02.ico"));
    internal static Icon pinkspinner03 => new Icon(Open("pinkspinner03.ico"));
    internal static Icon pinkspinner04 => new Icon(Open("pinkspinner04.ico"));
    internal static Icon pinkspinner05 => new Icon(Open("pinkspinner05.ico"));
    internal static Icon pinkspinner06 => new Icon(Open("pinkspinner06.ico"));
    internal static Icon pinkspinner07 => new Icon(Open("pinkspinner07.ico"));
    internal static Icon pinkspinner08 => new Icon(Open("pinkspinner08.ico"));
    internal static Icon pinkspinner09 => new Icon(Open("pinkspinner09.ico"));
    internal static Icon pinkspinner10 => new Icon(Open("pinkspinner10.ico"));
    internal static Icon pinkspinner11 => new Icon(Open("pinkspinner11.ico"));
    internal static Icon pinkspinner12 => new Icon(Open("pinkspinner12.ico"));
    internal static Icon pinkspinner13 => new Icon(Open("pinkspinner13.ico"));
    internal static Icon pinkspinner14 => new Icon(Open("pinkspinner14.ico"));
    internal static Icon pinkspinner15 => new Icon(Open("pinkspinner15.ico"));
    internal static Icon pinkspinner16 => new Icon(Open("pinkspinner16.ico"));
    // An Image reads its stream lazily, so that stream is left open for the Image's lifetime.
    internal static Image syncingbadge => Image.FromStream(Open("syncingbadge.png"));

    /// <summary>
    /// GetManifestResourceStream returns null when no resource has the built name, and names match
    /// case-sensitively, so a file renamed in Resources/ must be renamed in these properties as
    /// well.
    /// </summary>
    private static Stream Open(string fileName)
    {
      // For example, "odrivegrey.ico" is looked up as "welderix.Resources.odrivegrey.ico".
      return typeof(Resources).Assembly.GetManifestResourceStream("welderix.Resources." + fileName);
    }
  }
}
