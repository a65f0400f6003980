/*
 * Edits a table cell as free text in a borderless CommandHandlingTextBox, which is also the native
 * control. Text typed by the user sets modified; text loaded through SetEditorValue runs under the
 * internal-modification lock and does not. FinishEditing detaches and disposes the box and reports
 * a cancel whenever nothing was modified. As a result, Return, Tab and focus loss accept only real
 * changes, and Escape always cancels.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.WindowsForms.Input;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors
{
	public class CellEditorText : AbstractCellEditor
	{
		#region control TextBox

		/// <summary>
		/// Becomes true on unlocked text changes or on SetValue with modifiedByUser; the code here
		/// never resets it.
		/// </summary>
		private bool modified;

		private TextBox textBox;
		protected TextBox TextBox
		{
			get { return textBox; }
			// Moves all handlers and the input workaround registration to the new box; assigning
			// null detaches the old one.
			set
			{
				if (!ReferenceEquals(value, textBox))
				{
					if (textBox != null)
					{
						Workarounds.TableTreeCellEditorInputWorkaround.Unregister(textBox);
						textBox.TextChanged -= TextBoxOnTextChanged;
						textBox.LostFocus -= TextBoxOnLostFocus;
						textBox.GotFocus -= TextBoxOnGotFocus;
						textBox.KeyDown -= TextBoxOnKeyDown;
						textBox.Disposed -= TextBoxOnDisposed;
					}
					textBox = value;
					if (textBox != null)
					{
						textBox.TextChanged += TextBoxOnTextChanged;
						textBox.LostFocus += TextBoxOnLostFocus;
						textBox.GotFocus += TextBoxOnGotFocus;
						textBox.KeyDown += TextBoxOnKeyDown;
						textBox.Disposed += TextBoxOnDisposed;
						Workarounds.TableTreeCellEditorInputWorkaround.Register(textBox, this);
					}
				}
			}
		}

		private void TextBoxOnDisposed(object sender, EventArgs eventArgs)
		{
			TextBox = null;
		}

		/// <summary>
		/// Last known text, kept after the box is gone so that GetValue still has a result.
		/// </summary>
		protected string Text { get; private set; }

		public CellEditorText()
		{
			TextBox = new CommandHandlingTextBox
			{
				AutoSize = false,
				BorderStyle = BorderStyle.None,
				TextAlign = HorizontalAlignment.Left
			};
			NativeControl = TextBox;
		}

		#endregion

		// #Method (FinishEditing)-4
		//
		// Summary:
		//     Finishes editing.
		//     Also disposes the control that was displayed for editing the value.
		//
		// Returns:
		//     Flag which shows if the cell editor had control that was active for editing.
		public override bool FinishEditing(bool cancel, EventArgs causingEventArgs)
		{
			// The box is cleared first, so repeated calls, such as a focus loss during finishing,
			// return false. An unmodified edit is always reported as cancelled, whatever cancel
			// says.
			var temp = TextBox;
			if (temp != null)
			{
				TextBox = null;
				if (modified == false) cancel = true;
				EmitEditingFinished(cancel, causingEventArgs);
				WindowsFormsInvoker.Invoke(temp, temp.Dispose);
				return true;
			}
			else return false;
		}

		#region Event handlers

		private void TextBoxOnTextChanged(object sender, EventArgs eventArgs)
		{
			// Text is copied even during locked changes; only the modified flag depends on the
			// lock.
			if (InternalModification.Unlocked) modified = true;
			Text = TextBox.Text;
		}

		private void TextBoxOnKeyDown(object sender, KeyEventArgs keyEventArgs)
		{
			switch (keyEventArgs.KeyCode)
			{
				case Keys.Return:
					// do not handle this key (will interfere with undo handler/hot control)
					var returnArgs = KeyInputHandlerHelper.ConvertKeyEventArgsToKeyPressedEventArgs(keyEventArgs);
					FinishEditing(!modified, returnArgs);
					keyEventArgs.SuppressKeyPress = true;
					break;

				case Keys.Tab:
					// handle tab ourselves for accepting the edit
					var tabSourceControl = TextBox.Parent;
					var tabArgs = KeyInputHandlerHelper.ConvertKeyEventArgsToKeyPressedEventArgs(keyEventArgs);
					FinishEditing(!modified, tabArgs);
					// reset the handled flag for the TextBox or we never get the Tab key 
					// (because unhandled key events are passed to parent for processing)
					// send tab to parent to move the cell selection
					keyEventArgs.Handled = false;
					keyEventArgs.SuppressKeyPress = true;
					WindowsFormsHelper.SendKeyDown(tabSourceControl, keyEventArgs);
					break;

				case Keys.Escape:
					var escapeArgs = KeyInputHandlerHelper.ConvertKeyEventArgsToKeyPressedEventArgs(keyEventArgs);
					FinishEditing(true, escapeArgs);
					keyEventArgs.SuppressKeyPress = true;
					break;
			}
		}

		private void TextBoxOnGotFocus(object sender, EventArgs eventArgs)
		{
		}

		private void TextBoxOnLostFocus(object sender, EventArgs eventArgs)
		{
			FinishEditing(!modified, eventArgs);
		}

		#endregion

		#region AbstractTableEditor implementation

		/// <summary>
		/// Non-string values show as empty text, and the lock keeps this from counting as a user
		/// change.
		/// </summary>
		protected override void SetEditorValue(object value)
		{
			InternalModification.DoLocked(() =>
			{
				if (TextBox != null) TextBox.Text = (value as string ?? string.Empty);
			});
		}

		protected override bool GetEditorValue(out object editorValue)
		{
			if (TextBox != null)
			{
				editorValue = TextBox.Text;
				return true;
			}

			editorValue = null;
			return false;
		}

		/// <summary>
		/// For non-string values, Text becomes null while the box shows empty text.
		/// </summary>
		public override void SetValue(object value)
		{
			Text = value as string;
			SetEditorValue(value);
		}

		public override void SetValue(object value, bool modifiedByUser)
		{
			SetValue(value);
			// set modified flag after setting the value, because otherwise TextChanged will override the modified flag
			modified = modified || modifiedByUser;
		}

		/// <summary>
		/// Returns the box text while the box exists, and the cached Text otherwise.
		/// </summary>
		public override object GetValue()
		{
			object editorValue;
			if (GetEditorValue(out editorValue)) return editorValue;
			else return Text;
		}

		public override void SetBounds(IRectangle bounds)
		{
			if (TextBox != null) TextBox.SetBounds(bounds.X, bounds.Y, (int)bounds.Width, (int)bounds.Height);
		}

		public override void Focus()
		{
			if (TextBox != null) TextBox.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				var tempTextBox = TextBox;
				if (tempTextBox != null)
				{
					TextBox = null;
					tempTextBox.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Places the caret after the last character; this has no effect once editing has finished.
		/// </summary>
		public void SetCursorToEnd()
		{
			if(TextBox!=null)
				TextBox.SelectionStart = TextBox.Text.Length;
		}
	}
}
