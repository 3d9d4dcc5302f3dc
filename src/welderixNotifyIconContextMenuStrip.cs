/*
 * Context menu strip that calls the delegate given at construction each time it closes.
 */
using System.Windows.Forms;

namespace welderix
{
  internal class welderixNotifyIconContextMenuStrip : ContextMenuStrip
  {
    welderixNotifyIcon.ContextMenuDidCloseDelegate contextMenuDidCloseDelegate;

    public welderixNotifyIconContextMenuStrip(welderixNotifyIcon.ContextMenuDidCloseDelegate contextMenuDidCloseDelegate)
    {
      this.contextMenuDidCloseDelegate = contextMenuDidCloseDelegate;
    }

    protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
    {
      base.OnClosed(e);
      // Runs after base.OnClosed, so handlers of the Closed event have run first.
      contextMenuDidCloseDelegate.Invoke();
    }
  }
}
