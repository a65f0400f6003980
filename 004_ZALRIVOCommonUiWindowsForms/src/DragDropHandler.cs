/*
 * Bridges a Windows Forms control's drag-and-drop events to the platform-neutral
 * AbstractDragDropHandler. Enter and over look up the registered drop destination for each data
 * format and translate its effects. Move and drop emit neutral events in client coordinates. A
 * drop or a cancelled drag emits drag finished. BeginDrag starts a drag with one or several
 * formats. Dispose detaches every subscription and clears Control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.DragDrop;
using ZALRIVO.Common.Ui.Input;
using DragDropEffects = ZALRIVO.Common.Ui.DragDrop.DragDropEffects;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  using Point = System.Drawing.Point;

  public class DragDropHandler : AbstractDragDropHandler
  {
    protected override object DragSourceObject
    {
      get { return Control; }
    }

    protected Control Control { get; private set; }

    public DragDropHandler(Control control)
    {
      Control = control;

      Control.DragEnter += ControlOnDragEnter;
      Control.DragLeave += ControlOnDragLeave;
      Control.DragOver += ControlOnDragOver;
      Control.DragDrop += ControlOnDragDrop;

      Control.GiveFeedback += ControlOnGiveFeedback;
      Control.QueryContinueDrag += ControlOnQueryContinueDrag;
    }

    private void ControlOnQueryContinueDrag(object sender,
            QueryContinueDragEventArgs queryContinueDragEventArgs)
    {
      // Finished with true marks a cancel, while the drop path passes false.
      if(queryContinueDragEventArgs.Action == DragAction.Cancel)
      {
        EmitDragFinished(true);
        return;
      }
    }

    private void ControlOnGiveFeedback(object sender,
            GiveFeedbackEventArgs giveFeedbackEventArgs)
    {
    }

    /// <summary>
    /// Every format with a registered destination overwrites Effect, so the last match in
    /// GetFormats order wins. The source's AllowedEffect limits the result.
    /// </summary>
    private void ControlOnDragEnter(object sender, DragEventArgs dragEventArgs)
    {
      foreach(var format in dragEventArgs.Data.GetFormats())
      {
        DragDropEffects info;
        if (GetDropDestination(format, out info))
        {
          var effect = dragEventArgs.AllowedEffect & WindowsFormsDragDropHelpers.ToWindowsForms(info);
          dragEventArgs.Effect = effect;
        }
      }
    }

    private void ControlOnDragLeave(object sender, EventArgs e)
    {
      EmitDragLeave();
    }

    private void ControlOnDragOver(object sender, DragEventArgs dragEventArgs)
    {
      // DragEventArgs carries screen coordinates, and listeners get client coordinates.
      var point = Control.PointToClient(new Point(dragEventArgs.X, dragEventArgs.Y));
      var args = new WindowsFormsDragEventArgs(dragEventArgs, point.X, point.Y);
      EmitDragMove(args);

      if(!args.CanDrop)
      {
        // A listener that leaves Effect at None rejects a drop at this position.
        dragEventArgs.Effect = System.Windows.Forms.DragDropEffects.None;
      }
      else
      {
        foreach (var format in dragEventArgs.Data.GetFormats())
        {
          DragDropEffects info;
          if (GetDropDestination(format, out info))
          {
            // When the listener's effect lies inside the destination's set, the set narrows to it;
            // otherwise the full set is kept. Example: destination Copy|Move with listener Move
            // gives Move, and with listener Link it stays Copy|Move.
            if(info.HasFlag(args.Effect))
            {
              info = args.Effect;
            }
            var effect = dragEventArgs.AllowedEffect & WindowsFormsDragDropHelpers.ToWindowsForms(info);
            dragEventArgs.Effect = effect;
          }
        }
      }
    }

    private void ControlOnDragDrop(object sender, DragEventArgs dragEventArgs)
    {
      var point = Control.PointToClient(new Point(dragEventArgs.X, dragEventArgs.Y));
      // The effect Windows Forms settled on is passed explicitly, so it overrides the key-state
      // guess in WindowsFormsDragEventArgs.
      EmitDragDrop(new WindowsFormsDragEventArgs(dragEventArgs, point.X, point.Y,
        WindowsFormsDragDropHelpers.FromWindowsForms(dragEventArgs.Effect)));

      EmitDragFinished(false);
    }

    protected override void OnDropDestinationAdded()
    {
      // Windows Forms raises drag events only on controls with AllowDrop set, so adding any
      // destination turns it on.
      Control.AllowDrop = true;
      base.OnDropDestinationAdded();
    }

    public override void BeginDrag(string format, object data, DragDropEffects dragDropEffects)
    {
      // No drag starts when no effect is allowed.
      if(dragDropEffects != DragDropEffects.None)
        Control.DoDragDrop(new DataObject(format, data), WindowsFormsDragDropHelpers.ToWindowsForms(dragDropEffects));
    }

    /// <summary>
    /// Each key is a data format, and the effects of all entries are OR-ed together. Example: Text
    /// with Copy and another format with Move allows Copy|Move. An empty dictionary starts nothing.
    /// </summary>
    public void BeginDrag(Dictionary<string, Tuple<object, DragDropEffects>> dataToFormatDictionary)
    {
      DragDropEffects effect = DragDropEffects.None;
      DataObject data = new DataObject();
      foreach(var item in dataToFormatDictionary)
      {
        data.SetData(item.Key, item.Value.Item1);
        effect = effect | item.Value.Item2;
      }

      if (effect != DragDropEffects.None)
        Control.DoDragDrop(data, WindowsFormsDragDropHelpers.ToWindowsForms(effect));
    }

    protected override void Dispose(bool disposing)
    {
      // Control is cleared after unsubscribing, so a second Dispose skips this block.
      if(Control != null)
      {
        Control.DragEnter -= ControlOnDragEnter;
        Control.DragLeave -= ControlOnDragLeave;
        Control.DragOver -= ControlOnDragOver;
        Control.DragDrop -= ControlOnDragDrop;

        Control.GiveFeedback -= ControlOnGiveFeedback;
        Control.QueryContinueDrag -= ControlOnQueryContinueDrag;

        Control = null;
      }
    }
  }
}
