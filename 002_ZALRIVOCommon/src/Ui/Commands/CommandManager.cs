/*
 * Builds a command manager's handler chain from the controls that a focus monitor reports as
 * focused. The manager subscribes to the monitor's focus and disposal events and rebuilds the
 * chain on every focus change. A replaced monitor is disposed only when its Owner is this manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Ui.Input;

#nullable enable

namespace ZALRIVO.Common.Ui.Commands {
	
	public class CommandManager<TControl> : AbstractCommandManager, IFocusMonitoringCommandManager<TControl> {

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandManager{TControl}"/> class.
		/// </summary>
		public CommandManager(
			object owner
		) : base(
			owner
		) {
			
		}

		#endregion

		#region Properties
		public IFocusMonitor<TControl>? FocusMonitor {
			get;
			private set;
		}
		#endregion

		#region Functions
		protected override void Dispose(bool disposing) {
			
			base.Dispose(disposing);
			
			// Detaching the monitor also rebuilds the chain, which comes out empty because no
			// focus chain is read.
			if(disposing) {
				SetFocusMonitor(null);
				UpdateCommandChain();
			}
			
		}

		/// <inheritdoc />
		public void SetFocusMonitor(IFocusMonitor<TControl>? newFocusMonitor) {
			
			if(newFocusMonitor != FocusMonitor) {
				
				IFocusMonitor<TControl>? disposableFocusMonitor = null;
				
				if(FocusMonitor != null) {
					
					FocusMonitor.FocusChanged -= FocusMonitorOnFocusChanged;
					FocusMonitor.WillBeDisposed -= FocusMonitorOnWillBeDisposed;
					
					if(FocusMonitor.Owner == this)
						disposableFocusMonitor = FocusMonitor;
					
				}
				
				FocusMonitor = newFocusMonitor;

				if(FocusMonitor != null) {
					
					FocusMonitor.FocusChanged += FocusMonitorOnFocusChanged;
					FocusMonitor.WillBeDisposed += FocusMonitorOnWillBeDisposed;
					
				}
				
				// The old owned monitor is disposed only after its handlers are removed and the
				// new monitor is attached, so its WillBeDisposed no longer reaches this manager.
				if(disposableFocusMonitor != null && disposableFocusMonitor.Owner == this)
					disposableFocusMonitor.Dispose();
				
				UpdateCommandChain();
				
			}

		}

		private void FocusMonitorOnFocusChanged(object? sender, ValueChangedEventArgs<TControl> e) => UpdateCommandChain();
		/// <summary>
		/// When a monitor is about to be disposed, the manager detaches from it, which also
		/// rebuilds the chain without it.
		/// </summary>
		private void FocusMonitorOnWillBeDisposed(object? sender, EventArgs e) => SetFocusMonitor(null);

		protected override bool UpdateCommandChain() {
			
			HashSet<ICommandHandler>? tempDedupeSet = new HashSet<ICommandHandler>();
			var tempList = new List<ICommandHandler>();
			
			var objectPath = new List<ICommandHandler>();

			if(FocusMonitor != null) {
				
				// Only focus-chain entries that implement ICommandHandler contribute; each one
				// expands through BuildCommandHandlerChain, and all of them share one dedupe set
				// and one output list.
				objectPath.AddRange(FocusMonitor.EnumerateFocusChainTopToBottom().OfType<ICommandHandler>());
				
				foreach (ICommandHandler commandHandler in objectPath)
					BuildCommandHandlerChain(commandHandler, tempDedupeSet, tempList);
				
			}
			
			if(SetCommandHandlerChain(tempList))
				return true;

			Invalidate();
			return false;
			
		}

		#endregion
		
	}

}
