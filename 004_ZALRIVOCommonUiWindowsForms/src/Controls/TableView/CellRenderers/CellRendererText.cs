/*
 * Holds the text cell renderer and its shared text helpers. CellRendererHelper measures and draws
 * text from a CellRendererTextProperties bundle, which CellRendererText builds on each Render call
 * from its own colour, font, padding and alignment. CellRendererText draws DisplayText but sizes
 * and seeds editors from Text. When editable, a printable key press raises StartEditingRequest
 * and, if an editor was assigned in response, seeds it with the typed character. The renderer also
 * supports case-insensitive find and, in editable mode, replace, which reports the new string
 * through Edited.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;
using ZALRIVO.Common.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererTextProperties
	{
		public System.Drawing.Font Font { get; set; }
		public System.Drawing.Color Color { get; set; }
		public EllipsizeMode EllipsizeMode { get; set; }
		public uint Xpad { get; set; }
		public uint Ypad { get; set; }
		public float Xalign { get; set; }
		public float Yalign { get; set; }

		/// <summary>
		/// Defaults match the base renderer: default pads, horizontal alignment 0, vertical
		/// alignment 0.5, black text and end ellipsis.
		/// </summary>
		public CellRendererTextProperties()
		{
			Font = null;
			Color = System.Drawing.Color.Black;
			EllipsizeMode = EllipsizeMode.End;
			Xpad = AbstractCellRenderer.DEFAULT_X_PAD;
			Ypad = AbstractCellRenderer.DEFAULT_Y_PAD;
			Xalign = 0.0f;
			Yalign = 0.5f;
		}
	}

	public static class CellRendererHelper
	{
		/// <summary>
		/// The font is chosen in this order: the given font, then the control's font, then whatever
		/// the context already uses. The chosen font is copied and the copy disposed after
		/// measuring; cellArea is not read.
		/// </summary>
		public static void GetTextContentSize(IAbstractControl control, string text, System.Drawing.Font font, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			using (var context = control.CreateRenderContext())
			{
				Font myfont = null;
				if (font != null)
				{
					myfont = new Font(font);
				}
				else
				{
					var abstractFont = control.GetFont();
					if (abstractFont != null)
					{
						myfont = new Font((System.Drawing.Font)abstractFont.NativeFont);
					}
				}

				if (myfont != null)
				{
					context.SetFont(myfont);
				}

				var textSize = context.MeasureText(text);
				contentWidth = textSize.Width;
				contentHeight = textSize.Height;

				if (myfont != null)
				{
					myfont.Dispose();
				}
			}
		}

		public static void RenderText(IRenderContext context, Control control, string text, CellRendererTextProperties textProperties, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			// Null or empty text draws nothing.
			if (!string.IsNullOrEmpty(text))
			{
				context.EllipsizeMode = textProperties.EllipsizeMode;

				// A null font means that we are inheriting the default font from our displaying control.
				using (var ef = new Font(textProperties.Font ?? control.Font))
				{
					context.SetFont(ef);
					var treeColor = textProperties.Color;
					Color3b color = new Color3b(treeColor.R, treeColor.G, treeColor.B);

					if (rendererState.HasFlag(CellRendererState.Insensitive))
					{
						// Blend the color halfway towards light gray.
						color = color.Blend(Color3b.LightGray, 0.5);
					}

					context.SetColor(color);
					var stringSize = context.MeasureText(text, cellRectangle);
					var stringRect = new Rectangle(stringSize.Width, stringSize.Height);
					int x, y;
					UiHelpers.LayoutRectangle(stringRect, cellRectangle, textProperties.Xpad, textProperties.Ypad, textProperties.Xalign, textProperties.Yalign, out x, out y);
					context.DrawText(text, new Rectangle(x, y, stringRect.Width, stringRect.Height), TextPosition.CenterLeft);
				}
			}
		}
	}

	public class CellRendererText : AbstractCellRenderer, IKeyEventHandlingCellRenderer, IFindAndReplaceCompatibleCellRenderer
	{
		public Color?                      Color { get; set; }
		public Color?                      SelectedColor { get; set; }
		public System.Drawing.Font         Font { get; set; }
		public string                      Text { get; set; }
		/// <summary>
		/// DisplayText falls back to Text while no separate display string is set, and assigning
		/// null restores that fallback.
		/// </summary>
		public string                      DisplayText { get { return (displayText ?? Text); } set {displayText =value;} }
		public EllipsizeMode               EllipsizeMode { get; set; }

		private string displayText;

		protected override void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			CellRendererHelper.GetTextContentSize(control, Text, Font, ref cellArea, out contentWidth, out contentHeight);
		}

		/// <summary>
		/// An explicit Color wins. Otherwise the text is white on dark backgrounds (grayscale below
		/// 128) and black on light ones; for example, a background of grayscale 60 gets white text.
		/// SelectedColor and GetTextColor are not consulted in this overload.
		/// </summary>
		public override void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState, Color3b backgroundColor)
		{
			Color3b color;
			if (Color.HasValue)
			{
				color = Color.Value.ToCommon();
			}
			else if (backgroundColor.ToGrayScale() < 128)
			{
				color = Color3b.White;
			}
			else
			{
				color = Color3b.Black;
			}

			var treeColor = color.ToWindowsForms();

			// When rendering  with an explicit background color we ignore "SelectedColor".

			var rp = new CellRendererTextProperties { Color = treeColor, Font = Font, Xpad = Xpad, Ypad = Ypad, Xalign = Xalign, Yalign = Yalign, EllipsizeMode = EllipsizeMode };
			CellRendererHelper.RenderText(context, control, DisplayText, rp, backgroundRectangle, cellRectangle, clipRectangle, rendererState);
		}

		public override void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			// Selected rows use SelectedColor and other rows use Color. When the chosen one is
			// null, GetTextColor supplies the highlight text colour only for rows that are both
			// selected and focused.
			var usedColor = rendererState.HasFlag(CellRendererState.Selected) ? SelectedColor : Color;
			var rp = new CellRendererTextProperties
						  {
							  Color = usedColor ?? GetTextColor(rendererState),
							  Font = Font,
							  Xpad = Xpad,
							  Ypad = Ypad,
							  Xalign = Xalign,
							  Yalign = Yalign,
							  EllipsizeMode = EllipsizeMode
						  };

			CellRendererHelper.RenderText(context, control, DisplayText, rp, backgroundRectangle, cellRectangle, clipRectangle, rendererState);
		}

		/// <summary>
		/// Only editable mode yields an editor, seeded with Text rather than DisplayText. Assigning
		/// CellEditor subscribes the base class to its finish event, so Edited and EditingFinished
		/// are emitted when editing ends.
		/// </summary>
		public override Common.Ui.CellEditors.ICellEditor StartEditing(IRectangle cellArea)
		{
			if (Mode == CellRendererMode.Editable)
			{
				var result = new CellEditorText();
				result.SetBounds(cellArea);
				result.SetValue(Text);
				CellEditor = result;
				return (result);
			}
			else
			{
				return (null);
			}
		}

		public override object ClearValue
		{
			get { return (string.Empty); }
		}

		public bool IsInputChar(char keyChar, string nodePath)
		{
			return ((Mode == CellRendererMode.Editable) && IsInputChar(keyChar, Control.ModifierKeys));
		}

		/// <summary>
		/// Accepts letters, digits, punctuation and symbols typed with no modifier or with Shift
		/// alone; for example, Shift+A passes and Ctrl+A does not.
		/// </summary>
		public static bool IsInputChar(char keyChar, Keys modifiers)
		{
			return (((modifiers == Keys.None) || (modifiers == Keys.Shift))
					&& (char.IsLetterOrDigit(keyChar) || char.IsPunctuation(keyChar) || char.IsSymbol(keyChar) || char.IsNumber(keyChar)));
		}

		public bool OnKeyPress(KeyPressedEventArgs keyEvent, string nodePath)
		{
			if (Mode == CellRendererMode.Editable)
			{
				var keyChar = keyEvent.KeyChar;
				if (IsInputChar(keyChar, Control.ModifierKeys))
				{
					// A handler is expected to respond by calling StartEditing, which sets
					// CellEditor. The key is reported as handled even if no editor appears.
					EmitStartEditingRequest(nodePath);
					if (CellEditor != null)
					{
						// Replaces the seeded Text with the typed character, marked as a user
						// modification, and puts the cursor after it.
						CellEditor.SetValue(keyChar.ToString(), true);
						((CellEditorText)CellEditor).SetCursorToEnd();
					}

					return (true);
				}
			}

			return (false);
		}

		public bool OnKeyDown(KeyCodeEventArgs<Keys> keyEvent, string nodePath)
		{
			return (false);
		}

		public bool CanFind { get { return (true); } }
		public bool CanReplace { get { return (Mode == CellRendererMode.Editable); } }

		/// <summary>
		/// Searches DisplayText, so a cell matches on what is shown rather than on Text, ignoring
		/// case under the invariant culture.
		/// </summary>
		public bool Find(string searchString)
		{
			// A cell with neither DisplayText nor Text never matches.
			return (DisplayText != null && DisplayText.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0);
		}

		/// <summary>
		/// Only editable cells are changed. The match test ignores case, but string.Replace is
		/// ordinal and case-sensitive, so a match that differs only in case leaves the string
		/// unchanged and the method returns false.
		/// </summary>
		public bool Replace(string searchString, string replaceString)
		{
			if (Mode == CellRendererMode.Editable)
			{
				if (DisplayText != null && DisplayText.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					var result = DisplayText.Replace(searchString, replaceString);
					if (!StringComparer.Ordinal.Equals(result, DisplayText))
					{
						// Only Edited is raised; Text itself is not modified here.
						EmitEdited(result);
						return true;
					}
				}
			}

			return false;
		}
	}
}
