using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
    /// <summary>
    /// Windows message ids compared against Message.Msg.
    /// </summary>
    public static class WindowMessageIds
    {
        // Hit test the window in user's coordinate
        public const int WM_NCHITTEST = 0x84;
    }
}
