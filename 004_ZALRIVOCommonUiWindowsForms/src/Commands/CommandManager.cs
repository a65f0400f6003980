/*
 * Specializes the generic command manager to Windows Forms controls and passes the owner through.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms.Commands
{
    public class CommandManager:Ui.Commands.CommandManager<Control>
    {
        public CommandManager(object owner) : base(owner)
        {
        }
    }
}
