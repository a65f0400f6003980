/*
 * Lets a control accept dropped text. It registers the text format as a Copy destination. On drop
 * it passes the text to the supplied setter, cut to its first line unless multiline is enabled,
 * with tabs turned into spaces. The handler disposes itself when its control is disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.DragDrop;
using DragDropEffects = ZALRIVO.Common.Ui.DragDrop.DragDropEffects;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class TextDragDropHandler : DragDropHandler
  {
    private readonly Action<string> setTextFunction;
    private readonly bool supportMultilineText;

    public TextDragDropHandler(Control control, Action<string> setTextFunction, bool supportMultilineText = false)
      : base(control)
    {
      this.setTextFunction = setTextFunction;
      this.supportMultilineText = supportMultilineText;

      control.Disposed += ControlOnDisposed;
      AddDropDestination(DataFormats.Text, DragDropEffects.Copy);

      DragDrop += OnDragDrop;
    }

    private void ControlOnDisposed(object sender, EventArgs eventArgs)
      {
        // This must run before Dispose, because the base Dispose sets Control to null.
        Control.Disposed -= ControlOnDisposed;
        Dispose();
      }

    protected override void Dispose(bool disposing)
    {
      DragDrop -= OnDragDrop;
      base.Dispose(disposing);
    }

    private void OnDragDrop(object sender, AbstractDragEventArgs args)
    {
      var str = args.GetData(DataFormats.Text) as string;
      if(str != null && this.setTextFunction != null)
      {
        if(!supportMultilineText)
          using(var stringReader = new StringReader(str))
          {
            // Example: "ab\r\ncd" becomes "ab". An empty string gives null here and ends up as an
            // empty string.
            var line = stringReader.ReadLine();
            if(line != null)
              str = line;
            else
              str = string.Empty;
          }
        str = str.Replace('\t', ' ');
        this.setTextFunction(str);
      }
    }
  }
}
