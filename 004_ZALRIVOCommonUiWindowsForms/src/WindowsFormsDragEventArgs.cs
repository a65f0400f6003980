/*
 * Wraps a Windows Forms DragEventArgs as AbstractDragEventArgs. Data queries go straight to the
 * wrapped data object. The allowed, preferred and starting effects are computed once in the
 * constructor from the source's AllowedEffect and KeyState. Listeners may overwrite Effect, and
 * CanDrop holds whenever Effect is not None.
 */
using System.Windows.Forms;
using ZALRIVO.Common.Ui.DragDrop;
using DragDropEffects = ZALRIVO.Common.Ui.DragDrop.DragDropEffects;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class WindowsFormsDragEventArgs : AbstractDragEventArgs
  {
    private readonly DragDropEffects allowedEffects;
    private readonly DragDropEffects preferredEffect;
    private DragDropEffects effect;
    private readonly DragEventArgs dragEventArgs;

    public override bool ContainsData(string type)
    {
      return dragEventArgs.Data.GetDataPresent(type);
    }

    public override object GetData(string type)
    {
      return dragEventArgs.Data.GetData(type);
    }

    public override DragDropEffects AllowedEffects
    {
      get { return allowedEffects; }
    }

    public override DragDropEffects PreferredEffect
    {
      get { return preferredEffect; }
    }

    public override DragDropEffects Effect
    {
      get
      {
        return effect;
      }
      set
      {
        effect = value;
      }
    }

    public override bool CanDrop
    {
      get
      {
        return Effect != DragDropEffects.None;
      }
    }

    public WindowsFormsDragEventArgs(DragEventArgs dragEventArgs, int x, int y,
      DragDropEffects? effect = null)
      : base(x, y)
    {
      this.dragEventArgs = dragEventArgs;
      // When several of these KeyState bits are set, the later test wins, so the link bit beats
      // the copy bit, which beats the move bit.
      var move = dragEventArgs.KeyState & 4;
      var copy = dragEventArgs.KeyState & 8;
      var link = dragEventArgs.KeyState & 32;

      preferredEffect = DragDropEffects.None;
      if (move != 0)
        preferredEffect = DragDropEffects.Move;
      if (copy != 0)
        preferredEffect = DragDropEffects.Copy;
      if (link != 0)
        preferredEffect = DragDropEffects.Link;

      // Only Copy, Move and Link are taken from the source's allowed effects.
      allowedEffects = DragDropEffects.None;
      if (this.dragEventArgs.AllowedEffect.HasFlag(System.Windows.Forms.DragDropEffects.Copy))
        allowedEffects |= DragDropEffects.Copy;
      if (this.dragEventArgs.AllowedEffect.HasFlag(System.Windows.Forms.DragDropEffects.Move))
        allowedEffects |= DragDropEffects.Move;
      if (this.dragEventArgs.AllowedEffect.HasFlag(System.Windows.Forms.DragDropEffects.Link))
        allowedEffects |= DragDropEffects.Link;

      //take default flag
      if(preferredEffect == DragDropEffects.None || !allowedEffects.HasFlag(preferredEffect))
      {
        // Fallback order is Move, then Copy, then Link. Example: the key state picks Link but the
        // source allows Copy|Move, so preferred becomes Move.
        preferredEffect = DragDropEffects.None;
        if(allowedEffects.HasFlag(DragDropEffects.Link))
          preferredEffect = DragDropEffects.Link;
        if(allowedEffects.HasFlag(DragDropEffects.Copy))
          preferredEffect = DragDropEffects.Copy;
        if(allowedEffects.HasFlag(DragDropEffects.Move))
          preferredEffect = DragDropEffects.Move;
      }

      // An explicit effect, as passed on drop, wins; otherwise the preferred effect is the
      // starting value.
      this.effect = effect ?? this.preferredEffect;
    }
  }
}
