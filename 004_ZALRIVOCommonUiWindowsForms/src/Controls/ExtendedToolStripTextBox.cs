/*
 * Shows grey placeholder text (EmptyText) in a tool strip text box while the user has entered
 * nothing. Every placeholder write runs inside the depth counter's DoLocked, and OnTextChanged
 * ignores changes while it is locked. As a result, only user edits update enteredText, restore the
 * normal text colour and raise TextChanged.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls
{
	/// <summary>
	/// Provides a fully-functional <see cref="System.Windows.Forms.ToolStripTextBox"/>.
	/// </summary>
	public class ExtendedToolStripTextBox : System.Windows.Forms.ToolStripTextBox
	{
		private readonly ZALRIVO.Common.Editing.InternalModificationDepthCounter internalModification = new ZALRIVO.Common.Editing.InternalModificationDepthCounter();
		private string emptyText;
		private string enteredText;

		public ExtendedToolStripTextBox()
		{}

		public string EmptyText
		{
			get { return emptyText; }
			set 
			{
				// The comparison ignores case, so changing only the case of the placeholder does
				// nothing.
				if (!string.Equals(value, emptyText, StringComparison.InvariantCultureIgnoreCase))
				{
					emptyText = value;

					if (string.IsNullOrEmpty(enteredText))
					{
						internalModification.DoLocked(delegate
							{
								ForeColor = System.Drawing.Color.Gray;
								Text = emptyText;
							});
					}
				}
			}
		}

		#region Input event handlers

		protected override void OnEnter(EventArgs e)
		{
			if (string.IsNullOrEmpty(enteredText))
			{
				// Clears the placeholder on focus so the user starts typing into an empty box.
				internalModification.DoLocked(delegate { Text = string.Empty; });
			}

			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);

			// A user who clears the box leaves enteredText empty, so leaving it brings the
			// placeholder back.
			if (string.IsNullOrEmpty(enteredText))
			{
				internalModification.DoLocked(delegate
					{
						ForeColor = System.Drawing.Color.Gray;
						Text = emptyText;
					});
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// Placeholder writes arrive here while locked; they are neither recorded as entered
			// text nor passed on as TextChanged.
			if (internalModification.Unlocked)
			{
				ForeColor = System.Drawing.SystemColors.ControlText;
				enteredText = Text;

				base.OnTextChanged(e);
			}
		}

		#endregion
	}
}
