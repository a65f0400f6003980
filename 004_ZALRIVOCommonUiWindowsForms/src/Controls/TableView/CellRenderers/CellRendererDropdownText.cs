/*
 * Shows a value of type TValue as text in a cell and lets the user pick another value from
 * Options, either through a dropdown editor or by typing a character. Text comes from
 * GetDisplayString, which uses the optional formatter given to the constructor, falls back to
 * ToString and shows "<null>" for null. StartEditing builds the dropdown editor and keeps it in
 * CellEditor, which the Popup typing path uses after it requests editing. The Select typing path
 * never opens an editor; it emits the matching option as an edit and finishes editing at once.
 */
#region Using directives

using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common;
using ZALRIVO.Common.Input;


#endregion


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererDropdownText<TValue> : AbstractCellRenderer, IKeyEventHandlingCellRenderer
	{
		public CellRendererDropdownQuickEditMode QuickEditMode { get; set; }

		/// <summary>
		/// Optional formatter; the parameterless constructor leaves it null, so display text then
		/// comes from ToString.
		/// </summary>
		private readonly Func<TValue, string> getDisplayStringFunc;

		public CellRendererDropdownText()
		{
			// Typing a character opens the dropdown by default; the other constructor sets the
			// same default.
			this.QuickEditMode = CellRendererDropdownQuickEditMode.Popup;
		}

		protected string GetDisplayString(TValue value)
		{
			return value != null ?
				(this.getDisplayStringFunc != null ?
					getDisplayStringFunc(value) :
					value.ToString()) :
				"<null>";
		}

		public System.Drawing.Color? Color { get; set; }
		public System.Drawing.Font Font    { get; set; }

		public TValue Value { get; set; }

		public EllipsizeMode EllipsizeMode { get; set; }

		public List<TValue> Options        { get; set; }

		public CellRendererDropdownText(Func<TValue, string> getDisplayStringFunc)
		{
			this.getDisplayStringFunc = getDisplayStringFunc;
			this.QuickEditMode = CellRendererDropdownQuickEditMode.Popup;
		}

		protected override void GetContentSize(IAbstractControl control,
			ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			CellRendererHelper.GetTextContentSize(control, this.GetDisplayString(this.Value), this.Font,
				ref cellArea, out contentWidth, out contentHeight);
		}

		public override void Render(
			IRenderContext context, Control control,
			IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle,
			CellRendererState rendererState)
		{
			// An explicit Color takes precedence; without one, GetTextColor picks the color from
			// the renderer state.
			var props = new CellRendererTextProperties
			{
				Color        = this.Color ?? this.GetTextColor(rendererState),
				Font         = this.Font,
				Xpad         = this.Xpad,
				Ypad         = this.Ypad,
				Xalign       = this.Xalign,
				Yalign       = this.Yalign,
				EllipsizeMode = this.EllipsizeMode
			};

			CellRendererHelper.RenderText(context, control, this.GetDisplayString(this.Value), props,
				backgroundRectangle, cellRectangle, clipRectangle,
				rendererState);
		}

		public override ICellEditor StartEditing(IRectangle cellArea)
		{
			// Read-only cells and cells without an option list get no editor, and the caller
			// receives null.
			if (this.Mode == CellRendererMode.Editable && this.Options != null)
			{
				// The editor formats with the same GetDisplayString as the cell, so the selected
				// value reads the same in both places.
				var edit = new CellEditorDropdownText<TValue>(this.GetDisplayString);
				edit.SetBounds(cellArea);

				foreach (var value in this.Options)
				{
					string displayString;

					// Options go through the formatter directly rather than GetDisplayString, so a
					// null option here reaches the formatter; without one it shows as "<null>".
					if (this.getDisplayStringFunc != null)
						displayString = this.getDisplayStringFunc(value);
					else
						displayString = this.GetDisplayString(value);

					edit.AddOption(displayString, value);
				}

				// The current value is selected only after every option has been added.
				edit.SetValue(this.Value);

				// Kept so that OnKeyPress in Popup mode can set the editor's value after it
				// requests editing.
				this.CellEditor = edit;
				return edit;
			}

			return null;
		}

		public override object ClearValue
		{
			get { return null; }
		}

		public override void ClearContent()
		{
		}

		public bool IsInputChar(char keyChar, string nodePath)
		{
			return false;
		}

		public bool OnKeyPress(KeyPressedEventArgs keyEvent, string nodePath)
		{
			if (this.Mode != CellRendererMode.Editable)
				return false;

			if (this.QuickEditMode == CellRendererDropdownQuickEditMode.None)
				return false;


			// A missing or empty option list leaves the key unhandled.
			if (this.Options != null && this.Options.Count > 0)
			{
				char keyChar = keyEvent.KeyChar;

				// Only letters, digits, punctuation and symbols start a quick edit; space and
				// control characters return false.
				if (char.IsLetterOrDigit(keyChar) || char.IsPunctuation(keyChar) || char.IsSymbol(keyChar) || char.IsNumber(keyChar))
				{
					switch (this.QuickEditMode)
					{
						case CellRendererDropdownQuickEditMode.Select:
						{
							// The search starts after the current value's index, so repeated
							// presses of one letter cycle through the options that start with it;
							// a value not in the list gives -1 and a search from the top.
							int lastIndex = -1;

							if (this.Value != null)
								lastIndex = this.Options.IndexOf(this.Value);

							if (lastIndex < 0 || lastIndex >= this.Options.Count)
								lastIndex = -1;

							// Find sequence of items with the same starting character
							var keyString = keyChar.ToString();

							// Example: with options Apple, Banana, Avocado, Value Apple at index 0
							// and key 'a', index 1 fails and index 2 matches, so Avocado is
							// emitted.
							for (int optionIndex = lastIndex + 1; optionIndex < this.Options.Count; optionIndex++)
							{
								var option     = this.Options[optionIndex];
								var ddDisplayString = this.GetDisplayString(option);

								// Null appears only when the formatter returns null, and such
								// options never match.
								if (ddDisplayString == null || !ddDisplayString.StartsWith(keyString, StringComparison.InvariantCultureIgnoreCase))
									continue;

								// Bail early if the current item is already selected
								if (string.Equals(this.GetDisplayString(this.Value), ddDisplayString, StringComparison.Ordinal))
									return true;

								// OK, matching option found. Select it, and send "Edited" event.

								this.EmitEdited(option);
								// The selection is emitted as an edit and editing is finished
								// right away, without opening an editor.
								EmitEditingFinished(false, option, EventArgs.Empty);

								return true;
							}

							// Wrap-around: with Value Avocado at index 2 and key 'a', the first
							// loop finds nothing and this loop checks indexes 0 to 2, which
							// selects Apple. The range includes the current index, so if only the
							// current value matches, the equality check ends the search without an
							// edit.
							if (lastIndex >= 0)
							{
								for (int optionIndex = 0; optionIndex <= lastIndex; optionIndex++)
								{
									var option     = this.Options[optionIndex];
									var ddDisplayString = this.GetDisplayString(option);

									if (ddDisplayString == null || !ddDisplayString.StartsWith(keyString, StringComparison.InvariantCultureIgnoreCase))
										continue;

									// Bail early if the current item is already selected
									if (string.Equals(this.GetDisplayString(this.Value), ddDisplayString, StringComparison.Ordinal))
										return true;

									// OK, matching option found. Select it, and send "Edited" event.

									this.EmitEdited(option);
									EmitEditingFinished(false, option, EventArgs.Empty);
									return true;
								}
							}

							// The key counts as handled even when no option matched.
							return true;
						}

						case CellRendererDropdownQuickEditMode.Popup:
						{
							// Requests editing of this row; the editor is used below only if
							// CellEditor is set afterwards.
							this.EmitStartEditingRequest(nodePath);

							if (this.CellEditor != null)
							{
								// Find first letter that starts with the current keyboard input.
								// Unlike the "Select" mode, we don't look beyond the first element.

								var keyString = keyChar.ToString();

								foreach (var value in this.Options)
								{
									var ddDisplayString = this.GetDisplayString(value);

									if (ddDisplayString != null && ddDisplayString.StartsWith(keyString, StringComparison.InvariantCultureIgnoreCase))
									{
										// Select start entry and exit out:
										this.CellEditor.SetValue(value, true);
										return true;
									}
								}

								// Nothing found, order is important: Set first entry!
								var firstValue = this.Options[0];
								// With no match, the first option is selected; Options[0] exists
								// because the count was checked above.
								this.CellEditor.SetValue(firstValue, true);
							}

							return true;
						}
					}
				}
			}

			return false;
		}

		public bool OnKeyDown(KeyCodeEventArgs<Keys> keyEvent, string nodePath)
		{
			// Ignore.
			return false;
		}
	}
}
