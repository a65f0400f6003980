/*
 * Base key input handler whose Dispose override releases nothing.
 */
using ZALRIVO.Common.Input;

namespace ZALRIVO.Common.Ui.Input
{
    public abstract class AbstractKeyInputHandler : AbstractDisposable, IKeyInputHandler
    {
        protected override void Dispose(bool disposing)
        {
        }
    }
}
