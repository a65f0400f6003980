/*
 * Exposes a control's scroll handler, an event raised when that handler is replaced, and the
 * rectangle of its scrollable content.
 */
using ZALRIVO.Common.Events;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public interface IScrollableControl
    {
        #region Events

        event ValueChangedHandler<IScrollableControl, ScrollHandler> ScrollHandlerChanged;

        #endregion

        #region Properties

        ScrollHandler ScrollHandler { get; }

        #endregion

        #region Methods

        Rectangle GetScrollableContentRectangle();

        #endregion
    }
}
