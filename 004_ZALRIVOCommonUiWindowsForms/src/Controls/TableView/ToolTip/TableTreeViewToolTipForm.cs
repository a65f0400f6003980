/*
 * Paints a borderless tooltip window with an optional bold title above a body text, and measures
 * both with fonts derived from the form's own Font. Body text that contains a tab is laid out as a
 * table, with one row per line and one column per tab-separated field, each column as wide as its
 * widest field; other text is drawn as a single block. The measured text object and the derived
 * regular and bold fonts are cached. The cache is dropped when the text, the font, the monospace
 * flag or the window handle changes. MeasureSize serves callers that size the window and also
 * fixes the title and body areas that OnPaint draws into.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.Controls;


#endregion


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.ToolTip
{
	public class TableTreeViewToolTipForm : Form
	{
		/// <summary>
		/// Common shape of measured body text: the size found while measuring, and drawing into
		/// given bounds.
		/// </summary>
		private interface IToolTipText
		{
			uint Width { get; }
			uint Height { get; }
			void Render(RenderContext renderContext, IRectangle bounds);
		}


		private class NormalToolTipText : IToolTipText
		{
			private readonly string text;


			public uint Width { get; private set; }
			public uint Height { get; private set; }

			public void Render(RenderContext renderContext, IRectangle bounds)
			{
				renderContext.DrawText(text, bounds, TextPosition.CenterLeft);
			}

			public NormalToolTipText(uint width, uint height, string text)
			{
				this.Width  = width;
				this.Height = height;
				this.text   = text;
			}
		}

		private class TabularToolTipText : IToolTipText
		{
			private const uint COLUMN_SPACING = 10;
			private const uint ROW_SPACING    = 3;

			private readonly uint[] columnWidths;
			private readonly uint rowHeight;
			private readonly string[][] contents;


			/// <summary>
			/// Example: column widths 40 and 60 give Width 40 + 60 + 10 = 110, and three rows of
			/// height 13 give Height 39 + 2 * 3 = 45. Spacing is added only between columns and
			/// rows, not at the edges.
			/// </summary>
			public TabularToolTipText(IEnumerable<uint> columnWidths, uint rowHeight, string[][] contents)
			{
				this.columnWidths = columnWidths.ToArray();
				this.rowHeight    = rowHeight;


				// Calculate width:

				var width = 0u;
				int c     = this.columnWidths.Length;

				if (c > 0)
				{
					foreach (uint cw in this.columnWidths)
						width += cw;

					width += (uint) ((c - 1) * COLUMN_SPACING);
				}

				this.Width = width;


				// Calculate Height:

				this.contents = contents;

				int r = this.contents.Length;

				if (r > 0)
					this.Height = (uint) (rowHeight * r + (r - 1) * ROW_SPACING);
				else
					this.Height = 0;
			}

			public uint Width { get; private set; }
			public uint Height { get; private set; }

			public void Render(RenderContext renderContext, IRectangle bounds)
			{
				// X restarts at bounds.X for each row and steps by the column width plus spacing;
				// Y steps by rowHeight plus row spacing. Rows with fewer fields stop early, and
				// columnWidths has an entry for every field because CreateToolTipText sized it to
				// the longest row.
				var cell = new MutableRectangle(0, bounds.Y, 0, this.rowHeight);

				foreach (string[] content in this.contents)
				{
					uint colIndex = 0;
					cell.X = bounds.X;

					foreach (string item in content)
					{
						cell.Width = this.columnWidths[colIndex];
						renderContext.DrawText(item, cell, TextPosition.CenterLeft);

						cell.X += (int) (COLUMN_SPACING + cell.Width);
						colIndex++;
					}

					cell.Y += (int) (ROW_SPACING + this.rowHeight);
				}
			}
		}


		#region Fields
		/// <summary>
		/// Drawn in bold above the body text; null or empty means no title and no separator gap.
		/// </summary>
		public string Title;

		public uint HorizontalPadding;
		public uint VerticalPadding;


		private bool textMonospaceFont;

		/// <summary>
		/// The form font that the derived fonts were built from; UpdateFonts compares it with Font
		/// by reference to detect a change.
		/// </summary>
		private System.Drawing.Font currentNativeFont;
		private Font currentFont;
		private Font currentBoldFont;

		/// <summary>
		/// Cached measurement of Text in CurrentFont, built lazily by GetToolTipText.
		/// </summary>
		private IToolTipText toolTipText;
		#endregion


		/// <summary>
		/// Specifies whether to use a mono-spaced font for displaying tooltip text
		/// </summary>
		public bool TextMonospaceFont
		{
			get
			{
				return this.textMonospaceFont;
			}
			set
			{
				// Only the regular font depends on the monospace flag, so the bold font is kept.
				// The cached text is dropped because its measurements came from the old font.
				if (this.textMonospaceFont != value)
				{
					this.textMonospaceFont = value;
					if (this.currentFont != null)
					{
						this.currentFont.Release();
						this.currentFont = null;
					}
					this.toolTipText = null;
					this.UpdateFonts();
				}
			}
		}

		private System.Drawing.Font CurrentNativeFont
		{
			get
			{
				if (this.currentNativeFont != null)
					return this.currentNativeFont;

				this.UpdateFonts();
				return this.currentNativeFont;
			}
		}

		private Font CurrentFont
		{
			get
			{
				// Synchronizes with the form's font first, which may release a stale derived font.
				this.UpdateFonts();

				if (this.currentFont == null)
				{
					if (this.textMonospaceFont)
					{
						// Monospace keeps the form font's size but switches to the generic
						// monospace family.
						var nativeFont = new System.Drawing.Font(
							System.Drawing.FontFamily.GenericMonospace,
							this.currentNativeFont.Size);

						this.currentFont = new Font(nativeFont, true, true);
					}
					else
					{
						this.currentFont = new Font(this.currentNativeFont, false, true);
					}
				}

				return this.currentFont;
			}
		}

		private Font CurrentBoldFont
		{
			get
			{
				this.UpdateFonts();

				// The bold variant of the form font is built once per form font.
				if (this.currentBoldFont == null)
					this.currentBoldFont = new Font(new System.Drawing.Font(this.currentNativeFont, FontStyle.Bold), true, true);

				return this.currentBoldFont;
			}
		}

		private IToolTipText CreateToolTipText(RenderContext renderContext, string text)
		{
			// Null or empty text yields no text object, which callers treat as zero body height.
			if (string.IsNullOrEmpty(text))
				return null;

			// A single tab anywhere switches the whole text to tabular layout, so lines without
			// tabs become one-field rows.
			if (text.IndexOf('\t') >= 0)
			{
				// Tabular text:

				List<uint> columnWidths = new List<uint>();
				List<string[]> contents = new List<string[]>();

				uint rowHeight = 0;
				uint columnCount = 0;

				using (var reader = new StringReader(text))
				{
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						var row = line.Split('\t');
						contents.Add(row);

						// The width list grows whenever a row has more fields than any row before
						// it; new columns start at zero width.
						for (; row.Length > columnCount; columnCount++)
							columnWidths.Add(0);

						int colIndex = 0;

						foreach (string item in row)
						{
							var size = renderContext.MeasureText(item);

							// All rows share one height: the tallest field found in any row.
							rowHeight = Math.Max(rowHeight, size.Height);

							uint currentColumnWidth = columnWidths[colIndex];

							if (size.Width > currentColumnWidth)
								columnWidths[colIndex] = size.Width;

							colIndex++;
						}
					}

					return new TabularToolTipText(columnWidths, rowHeight, contents.ToArray());
				}
			}
			else
			{
				// Normal text:

				var size = renderContext.MeasureText(text);
				return new NormalToolTipText(size.Width, size.Height, text);
			}
		}

		/// <summary>
		/// Width starts at fixedWidth when one is given (zero means measure freely), grows to the
		/// wider of title and body, and then gets ContentPadding on both sides. Height is title
		/// plus separator plus body plus padding at top and bottom. Example with ContentPadding 2,
		/// a title 13 high and a body 30 high: 13 + 4 + 30 + 4 = 51.
		/// </summary>
		public void MeasureSize(Graphics graphics, RenderContext renderContext, string title, string text, uint fixedWidth,
			out uint width, out uint height, out uint titleHeight, out uint separatorHeight, out uint textHeight)
		{
			RenderContext specialRenderContext = null;

			try
			{
				// Uses the caller's context when one is given; otherwise it creates one from the
				// given graphics or from the form, and the finally block disposes it only in that
				// case.
				specialRenderContext = renderContext ?? new RenderContext(graphics ?? this.CreateGraphics(), null, graphics == null);

				// Width / height will now be determined by this method

				width = 0;

				bool autoWidth = true;

				if (fixedWidth > 0)
				{
					autoWidth = false;
					width = fixedWidth;
				}

				height = 0;


				// Handle title text:

				if (!string.IsNullOrEmpty(title))
				{
					specialRenderContext.SetFont(this.CurrentBoldFont);

					Size titleSize;

					if (autoWidth)
						titleSize = specialRenderContext.MeasureText(title);
					else
						titleSize = specialRenderContext.MeasureText(title, new Rectangle(width, 0));

					titleHeight = titleSize.Height;
					// The gap between title and body is twice ContentPadding; it is reset to zero
					// below when there is no body text.
					separatorHeight = 2 * this.ContentPadding;

					width = Math.Max(width, titleSize.Width);
					height += titleHeight;
				}
				else
				{
					titleHeight = 0;
					separatorHeight = 0;
				}


				// Handle tool tip content:

				specialRenderContext.SetFont(this.CurrentFont);
				// The body is measured with the regular font, which is the font OnPaint uses to
				// draw it.
				var toolTipText = this.CreateToolTipText(specialRenderContext, text);

				if (toolTipText != null)
				{
					width = Math.Max(toolTipText.Width, width);
					textHeight = toolTipText.Height;
					height += textHeight;
				}
				else
				{
					textHeight = 0;
					separatorHeight = 0;
				}

				width  += 2 * this.ContentPadding;
				height += separatorHeight + 2 * this.ContentPadding;
			}
			finally
			{
				if (specialRenderContext != null && renderContext == null)
					specialRenderContext.Dispose();
			}
		}

		private IToolTipText GetToolTipText(RenderContext renderContext)
		{
			if (toolTipText != null)
				return toolTipText;

			// The context's previous font is restored afterwards, so measuring here does not
			// change the font the caller draws with.
			var lastFont = renderContext.Font;

			renderContext.SetFont(this.CurrentFont);
			toolTipText = this.CreateToolTipText(renderContext, this.Text);

			renderContext.SetFont(lastFont);

			return toolTipText;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// Any change that affects measurement drops the cached text, so it is rebuilt on the
			// next paint.
			toolTipText = null;
			base.OnTextChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			toolTipText = null;
			this.UpdateFonts();
			base.OnFontChanged(e);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			toolTipText = null;
			this.UpdateFonts();
			base.OnHandleCreated(e);
		}

		public uint ContentPadding { get; set; }

		private void UpdateFonts()
		{
			// The comparison is by reference, so a new Font object counts as a change even when
			// its properties are equal; the derived fonts are released here and rebuilt lazily.
			if (!object.ReferenceEquals(this.Font, this.currentNativeFont))
			{
				// Form's font was changed, rebuild abstract fonts

				if (this.currentFont != null)
				{
					this.currentFont.Release();
					this.currentFont = null;
				}

				if (this.currentBoldFont != null)
				{
					this.currentBoldFont.Release();
					this.currentBoldFont = null;
				}

				this.currentNativeFont = this.Font;
			}
		}

		public TableTreeViewToolTipForm()
		{
			// All painting happens in OnPaint, including the background and the border.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			this.StartPosition = FormStartPosition.Manual;

			this.FormBorderStyle = FormBorderStyle.None;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.ContentPadding = 2;

			// Seeding the cache with the current font means the first UpdateFonts call sees no
			// change.
			this.currentNativeFont = this.Font;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.UpdateFonts();

			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			var renderRegion = UiHelper.ToCommon(e.ClipRectangle);

			using (var renderContext = new RenderContext(e.Graphics, renderRegion, false))
			{
				// The outline is one pixel smaller than the client area in each direction, and
				// both the fill and the border are drawn from it.
				var outline = UiHelper.ToCommonMutable(this.ClientRectangle);
				outline.Width--;
				outline.Height--;

				// Draw background:
				renderContext.SetColor(UiHelper.ToCommon(SystemColors.Info));
				renderContext.FillRectangle(outline);

				// Draw border:
				renderContext.SetColor(UiHelper.ToCommon(SystemColors.ActiveBorder));
				renderContext.DrawRectangle(outline);


				// Draw text:
				renderContext.SetColor(this.ToolTipColor ?? UiHelper.ToCommon(SystemColors.InfoText));


				uint width, height, titleHeight, separatorHeight, textHeight;
				// The outline width is passed as the fixed width, so the returned width minus
				// padding, and with it the title and body area, is the larger of the outline width
				// and the content width.
				this.MeasureSize(e.Graphics, renderContext, this.Title, this.Text, outline.Width,
					out width, out height, out titleHeight, out separatorHeight, out textHeight);


				var titleArea = new MutableRectangle(
					(int) (outline.X + this.ContentPadding), (int) (outline.Y + this.ContentPadding),
					width - 2 * this.ContentPadding, titleHeight);

				if (!string.IsNullOrEmpty(this.Title))
				{
					renderContext.SetFont(this.CurrentBoldFont);
					renderContext.DrawText(this.Title, titleArea, TextPosition.CenterLeft);
					// The body starts below the title and the separator gap.
					titleArea.Y += (int) (titleHeight + separatorHeight);
				}


				var toolTipText = this.GetToolTipText(renderContext);

				if (toolTipText != null)
				{
					renderContext.SetFont(this.CurrentFont);
					// The same rectangle is reused for the body, with the body's measured height.
					titleArea.Height = textHeight;
					toolTipText.Render(renderContext, titleArea);
				}
				else if (!string.IsNullOrEmpty(this.Text))
				{
					titleArea.Height = textHeight;

					renderContext.SetFont(this.CurrentFont);
					renderContext.DrawText(this.Text, titleArea, TextPosition.CenterLeft);
				}
			}
		}

		protected override bool ShowWithoutActivation
		{
			get
			{
				// We dont want this window to be activated when clicked upon
				return true;
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				cp.ExStyle |= 0x8;
				return cp;
			}
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WindowMessageIds.WM_NCHITTEST:
					m.Result = new IntPtr(HitTestResults.HT_TRANSPARENT);
					break;
			}

			base.WndProc(ref m);
		}

		public Color3b ToolTipColor { get; set; }
	}
}
