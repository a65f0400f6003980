/*
 * Edits a table cell by choosing one TValue from a drop-down list held in a Panel, which serves as
 * the native control. Each option is wrapped with its display text, and GetEditorValue reads the
 * wrapped value back from the selection. Editing ends in FinishEditing on Return, Escape, focus
 * loss, closing the list without a change, or a committed selection. FinishEditing detaches the
 * combo box first, so only the first of these calls raises the finished event. The fields
 * modified, changeCommitted and originalIndex together decide whether the edit is reported as
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.WindowsForms.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors
{
	public class CellEditorDropdownText<TValue> : AbstractCellEditor
	{
		private readonly Func<TValue, string> getDisplayStringFunc;

		/// <summary>
		/// Falls back to ToString, and then to the literal "&lt;null&gt;", when no display function
		/// was given.
		/// </summary>
		public string GetDisplayString(TValue value)
		{
			if (getDisplayStringFunc != null) return getDisplayStringFunc(value);
			if (value != null) return value.ToString();
			return "<null>";
		}

		#region control DropdownBox

		/// <summary>
		/// Set by a committed selection or by SetValue with modifiedByUser; it decides whether
		/// focus loss or closing the list cancels the edit.
		/// </summary>
		private bool modified;

		private Panel dropdownBoxContainer;
		private ComboBox dropdownBox;
		protected ComboBox DropdownBox
		{
			get { return dropdownBox; }
			// Replacing the box moves every event subscription and the input workaround
			// registration to the new one. Assigning null detaches the old box; FinishEditing and
			// Dispose rely on this.
			set
			{
				if (!ReferenceEquals(value, dropdownBox))
				{
					if (dropdownBox != null)
					{
						Workarounds.TableTreeCellEditorInputWorkaround.Unregister(dropdownBox);
						dropdownBox.Disposed -= DropdownBoxOnDisposed;
						dropdownBox.SelectedIndexChanged -= DropdownBoxOnSelectedIndexChanged;
						dropdownBox.SelectedValueChanged -= DropdownBoxOnSelectedValueChanged;
						dropdownBox.SelectionChangeCommitted -= DropdownBoxOnSelectionChangeCommitted;
						dropdownBox.LostFocus -= DropdownBoxOnLostFocus;
						dropdownBox.GotFocus -= DropdownBoxOnGotFocus;
						dropdownBox.KeyDown -= DropdownBoxOnKeyDown;
						dropdownBox.DropDownClosed -= DropdownBoxOnDropDownClosed;
					}
					dropdownBox = value;
					if (dropdownBox != null)
					{
						dropdownBox.Disposed += DropdownBoxOnDisposed;
						dropdownBox.SelectedIndexChanged += DropdownBoxOnSelectedIndexChanged;
						dropdownBox.SelectedValueChanged += DropdownBoxOnSelectedValueChanged;
						dropdownBox.SelectionChangeCommitted += DropdownBoxOnSelectionChangeCommitted;
						dropdownBox.LostFocus += DropdownBoxOnLostFocus;
						dropdownBox.GotFocus += DropdownBoxOnGotFocus;
						dropdownBox.KeyDown += DropdownBoxOnKeyDown;
						dropdownBox.DropDownClosed += DropdownBoxOnDropDownClosed;
						Workarounds.TableTreeCellEditorInputWorkaround.Register(dropdownBox, this);
					}
				}
			}
		}

		/// <summary>
		/// Once set, the next selection change ends editing instead of only updating Value.
		/// </summary>
		private bool changeCommitted;

		/// <summary>
		/// The selected index when the value was loaded, or -1 when no option matched. It is
		/// compared with the current index to tell whether the user changed anything.
		/// </summary>
		private int originalIndex;

		private void DropdownBoxOnSelectionChangeCommitted(object sender, EventArgs eventArgs)
		{
			changeCommitted = true;
			modified = true;
		}

		/// <summary>
		/// Closing the list without a committed change counts as a cancel.
		/// </summary>
		private void DropdownBoxOnDropDownClosed(object sender, EventArgs eventArgs)
		{
			if(modified == false)
				FinishEditing(true, eventArgs);
		}

		protected TValue Value { get; private set; }

		private class Option
		{
			public string Text { get; private set; }

			public TValue Value { get; private set; }

			public Option(string text, TValue value)
			{
				// A null text falls back to the value's ToString, or to empty text for a null
				// value.
				Text = text ?? (value != null ? value.ToString() : string.Empty);
				Value = value;
			}

			public override string ToString()
			{
				return Text;
			}
		}

		private List<Option> options;

		/// <summary>
		/// Rebuilds the option list, and a null argument clears it. The combo box is refilled under
		/// the internal-modification lock, so the selection handlers ignore the refill and
		/// selecting the first option does not change Value.
		/// </summary>
		public void SetOptions(IEnumerable<TValue> items)
		{
			if (items != null)
			{
				options = new List<Option>();
				foreach (var item in items)
				{
					var option = new Option(GetDisplayString(item), item);
					options.Add(option);
				}
			}
			else
			{
				options = null;
			}
			if (DropdownBox != null)
			{
				InternalModification.DoLocked(() =>
				{
					DropdownBox.Items.Clear();
					if (options != null)
					{
						foreach (var option in options)
						{
							DropdownBox.Items.Add(option);
						}
						// Select the first item to avoid confusion.
						if (options.Count > 0)
							DropdownBox.SelectedIndex = 0;
					}
				});
			}
		}

		/// <summary>
		/// Appends without touching the selection; the combo box is updated only while it still
		/// exists.
		/// </summary>
		public void AddOption(string text, TValue value)
		{
			var option = new Option(text, value);
			ListHelper.Add(ref options, option);
			if (DropdownBox != null)
			{
				InternalModification.DoLocked(() => DropdownBox.Items.Add(option));
			}
		}

		public CellEditorDropdownText()
		{
			DropdownBox = new ComboBox
			{
				DropDownStyle = ComboBoxStyle.DropDownList,
				FlatStyle = FlatStyle.Flat,
				IntegralHeight = false,
				Dock = DockStyle.Fill,
			};

			dropdownBoxContainer = new Panel();
			dropdownBoxContainer.Controls.Add(DropdownBox);
			// The panel is the native control: SetBounds sizes the panel, and the combo box fills
			// it.
			NativeControl = dropdownBoxContainer;
		}

		public CellEditorDropdownText(Func<TValue, string> getDisplayStringFunc)
			: this()
		{
			this.getDisplayStringFunc = getDisplayStringFunc;
		}

		private void DropdownBoxOnDisposed(object sender, EventArgs eventArgs)
		{
			DropdownBox = null;
		}

		#endregion

		// #Method (FinishEditing)-5
		//
		// Summary:
		//     Finishes editing.
		//     Also disposes the control that was displayed for editing the value.
		//
		// Returns:
		//     Flag which shows if the cell editor had control that was active for editing.
		public override bool FinishEditing(bool cancel, EventArgs causingEventArgs)
		{
			// The box is cleared before the event is raised, so any focus loss or close caused
			// during the event finds no box and returns false. Disposal goes through
			// WindowsFormsInvoker after the event.
			var temp = DropdownBox;
			if (temp != null)
			{
				DropdownBox = null;
				EmitEditingFinished(cancel, causingEventArgs);
				WindowsFormsInvoker.Invoke(temp, temp.Dispose);
				return true;
			}
			else return false;
		}

		#region Event handlers

		/// <summary>
		/// Ignored during locked internal changes. Sets Value from the selected option, or to
		/// default when that option's value is not a TValue. If a change was committed, it ends
		/// editing as accepted.
		/// </summary>
		private void DropdownBoxOnSelectedIndexChanged(object sender, EventArgs eventArgs)
		{
			if (InternalModification.Unlocked)
			{
				object sv;
				if (GetEditorValue(out sv))
				{
					if (sv is TValue) Value = (TValue)sv;
					else Value = default(TValue);
				}

				if (changeCommitted)
				{
					modified = originalIndex != DropdownBox.SelectedIndex;
					FinishEditing(false, eventArgs);
				}
			}
		}

		/// <summary>
		/// Applies the same logic as the index handler. Once FinishEditing has detached the box,
		/// neither handler is subscribed any longer.
		/// </summary>
		private void DropdownBoxOnSelectedValueChanged(object sender, EventArgs eventArgs)
		{
			if (InternalModification.Unlocked)
			{
				object sv;
				if (GetEditorValue(out sv))
				{
					if (sv is TValue) Value = (TValue)sv;
					else Value = default(TValue);
				}

				if (changeCommitted)
				{
					modified = originalIndex != DropdownBox.SelectedIndex;
					FinishEditing(false, eventArgs);
				}
			}
		}

		private void DropdownBoxOnKeyDown(object sender, KeyEventArgs keyEventArgs)
		{
			switch (keyEventArgs.KeyCode)
			{
				case Keys.Return:
					// do not handle this key (will interfere with undo handler/hot control)
					// handle Return key within KeyDown, because when DropDown is open and Return is pressed KeyPress and KeyDown are called, but not KeyUp
					changeCommitted = true;
					// For example, an original index of 2 and a current index of 2 make modified
					// false, so FinishEditing receives cancel true.
					modified = originalIndex != DropdownBox.SelectedIndex;
					var returnArgs = KeyInputHandlerHelper.ConvertKeyEventArgsToKeyPressedEventArgs(keyEventArgs);
					FinishEditing(!modified, returnArgs);
					break;

				case Keys.Escape:
					// handle Escape key within KeyDown, because when DropDown is open and Return is pressed KeyPress and KeyDown are called, but not KeyUp
					var escapeArgs = KeyInputHandlerHelper.ConvertKeyEventArgsToKeyPressedEventArgs(keyEventArgs);
					FinishEditing(true, escapeArgs);
					break;
			}
		}

		private void DropdownBoxOnGotFocus(object sender, EventArgs eventArgs)
		{
		}

		/// <summary>
		/// Focus loss accepts the edit only when something was modified.
		/// </summary>
		private void DropdownBoxOnLostFocus(object sender, EventArgs eventArgs)
		{
			FinishEditing(!modified, eventArgs);
		}

		#endregion

		#region AbstractEditor implementation

		/// <summary>
		/// originalIndex stays -1 when no option's value equals the given value, and the selection
		/// is left as it was.
		/// </summary>
		protected override void SetEditorValue(object value)
		{
			if (DropdownBox != null)
			{
				// if value is not in list, it will not shown, because in SetValue(object value) this method will only be called if the list contains an item matching value.
				originalIndex = -1;
				foreach(var option in DropdownBox.Items.OfType<Option>())
					if (Equals(option.Value, value))
					{
						var matchingItem = option;
						InternalModification.DoLocked(() => {
							DropdownBox.SelectedItem = matchingItem; 
							// There are cases when SelectedIndexChanged will not be raised when setting new SelectedItem, hence the original index will not be set
							originalIndex = DropdownBox.SelectedIndex;
						});
						break;
					}
			}
		}

		protected override bool GetEditorValue(out object editorValue)
		{
			if (DropdownBox != null)
			{
				var item = DropdownBox.SelectedItem as Option;
				if (item != null)
				{
					editorValue = item.Value;
					return true;
				}
			}

			editorValue = null;
			return false;
		}

		/// <summary>
		/// A value of another type leaves Value unchanged but is still matched against the options.
		/// </summary>
		public override void SetValue(object value)
		{
			if (value is TValue) Value = (TValue)value;
			else if (value == null) Value = default(TValue);
			SetEditorValue(value);
		}

		/// <summary>
		/// A change made by the user keeps the previous originalIndex, so the new selection still
		/// counts as different from the starting one.
		/// </summary>
		public override void SetValue(object value, bool modifiedByUser)
		{
			var backupIndex = originalIndex;
			SetValue(value);
			// set modified flag after setting the value, because otherwise SelectedIndexChanged event might override the modified flag
			modified = modified || modifiedByUser;
			if (modifiedByUser)
				originalIndex = backupIndex;
		}

		/// <summary>
		/// Prefers the selected option's value, and falls back to the cached Value once the box is
		/// gone or nothing is selected.
		/// </summary>
		public override object GetValue()
		{
			object editorValue;
			if (GetEditorValue(out editorValue)) return editorValue;
			else return Value;
		}

		public override void SetBounds(IRectangle bounds)
		{
			if (dropdownBoxContainer != null)
			{
				// The height is at least the combo box height; a 12-pixel cell with a 21-pixel box
				// gets a 21-pixel panel.
				int height = (int)bounds.Height;
				if (DropdownBox != null)
					height = Math.Max(DropdownBox.Height, height); //hack to display the dropdown in a nice way even if the cell is too big
				dropdownBoxContainer.SetBounds(bounds.X, bounds.Y, (int)bounds.Width, height);
			}
		}

		/// <summary>
		/// Widens the list to the widest option text plus two border widths, and never narrows it.
		/// The list height fits every item: ItemHeight 15, four items and a 1-pixel border give 62.
		/// It then focuses the box and opens the list.
		/// </summary>
		public override void Focus()
		{
			if (DropdownBox != null)
			{
				//hack to adjust drop down width to longest item
				var borderSize = SystemInformation.BorderSize;
				var testSize = 0;
				using (var gr = Graphics.FromHwnd(DropdownBox.Handle))
				{
					if (options != null)
					{
						foreach (var option in options)
						{
							var size = UiHelpers.MeasureText(gr, DropdownBox.Font, option.Text);
							testSize = Math.Max(testSize, size.Width);
						}
					}
				}
				testSize = testSize + 2 * borderSize.Width;
				if (testSize > DropdownBox.DropDownWidth)
					DropdownBox.DropDownWidth = testSize;
				DropdownBox.DropDownHeight = DropdownBox.ItemHeight * DropdownBox.Items.Count + 2 * borderSize.Height; //-> only one which worked
				DropdownBox.Focus();
				DropdownBox.DroppedDown = true;
			}
		}

		/// <summary>
		/// Clearing the property before disposing unhooks the handlers, so the Disposed handler
		/// does not call back into this editor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				var tempDropdownBox = DropdownBox;
				if (tempDropdownBox != null)
				{
					DropdownBox = null;
					tempDropdownBox.Dispose();
				}
				var tempdropdownBoxContainer = dropdownBoxContainer;
				if (tempdropdownBoxContainer != null)
				{
					dropdownBoxContainer = null;
					tempdropdownBoxContainer.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
