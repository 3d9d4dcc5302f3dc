/*
 * Label that keeps its width and sets its height to fit its word-wrapped text whenever the text,
 * font or size changes. Setting Height raises OnSizeChanged again, so a flag stops that nested
 * resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace welderix
{
  public class AutoSizingLabel : Label
  {
     bool resizingInProgress;
     public AutoSizingLabel()
     {
        // With AutoSize off, the computed height is not overridden and the width stays as set.
        AutoSize = false;

        resizingInProgress = false;
     }
  
     private void resizeLabel()
     {
        if (resizingInProgress)
        {
           return;
        }
  
        try
        {
           resizingInProgress = true;
           // The width is fixed and the height unbounded, so the text wraps at the current width
           // and only the height grows.
           Size maximumSize = new Size(Width, int.MaxValue);
           Size proposedSize = TextRenderer.MeasureText(Text, Font, maximumSize, TextFormatFlags.WordBreak);
           Height = proposedSize.Height + Padding.Bottom + Padding.Top;
        }
        finally
        {
           // The flag is reset even if measuring throws, so later resizes still run.
           resizingInProgress = false;
        }
     }
  
     protected override void OnTextChanged(EventArgs e)
     {
        base.OnTextChanged(e);
  
        resizeLabel();
     }
  
     protected override void OnFontChanged(EventArgs e)
     {
        base.OnFontChanged(e);
  
        resizeLabel();
     }
  
     protected override void OnSizeChanged(EventArgs e)
     {
        base.OnSizeChanged(e);
  
        resizeLabel();
     }
  }
}
