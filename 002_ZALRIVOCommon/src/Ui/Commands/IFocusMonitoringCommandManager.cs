/*
 * Command manager that also holds a focus monitor for controls of type TControl, which can be
 * replaced.
 */
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.Commands {
	public interface IFocusMonitoringCommandManager<TControl>
		: ICommandManager {
		IFocusMonitor<TControl> FocusMonitor { get; }
		void SetFocusMonitor(IFocusMonitor<TControl> newFocusMonitor);
	}
}
