/*
 * Draws a table cell showing a text label, optionally on top of a progress bar. When ProgressName
 * is set it becomes the label and also turns on a bar filled to Progress; otherwise Text is shown
 * alone. Nothing is drawn when the chosen label is null or empty. Layout uses the base renderer's
 * padding and alignment, and the text goes through the shared cell helper. Size requests measure
 * Text with the control's font, and no editor is ever created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UpdateManager.DataModel;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using Color=System.Drawing.Color;
using EllipsizeMode=ZALRIVO.Common.Ui.EllipsizeMode;
using Font=System.Drawing.Font;
using Rectangle=ZALRIVO.Common.Ui.Rectangle;
using Control=System.Windows.Forms.Control;
using CellRendererState = ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererState;
using CellRendererHelper = ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererHelper;
using CellRendererTextProperties = ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers.CellRendererTextProperties;
using ProgressBarRenderer = System.Windows.Forms.ProgressBarRenderer;

namespace UpdateManagerView_Forms.UI.CellRenderers
{
    public class CellRendererStatusAndProgress : AbstractCellRenderer
    {
        public UpdateStatus Status { get; set; }
        
        /// <summary>
        /// When set, replaces the colour the base renderer picks for the current cell state.
        /// </summary>
        public Color? Color { get; set; }
        
        /// <summary>
        /// Font handed to the text renderer in Render; GetContentSize measures with the control's
        /// font instead.
        /// </summary>
        public Font Font { get; set; }
        
        public string Text { get; set; }
        
        /// <summary>
        /// When non-null, it is shown instead of Text and also turns on the progress bar.
        /// </summary>
        public string ProgressName { get; set; }
        
        /// <summary>
        /// Fraction of the inner bar width to fill, for example 0.25 of a 96-pixel bar gives a
        /// 24-pixel chunk.
        /// </summary>
        public float Progress { get; set; }
        
        public EllipsizeMode EllipsizeMode { get; set; }
        
        /// <summary>
        /// Measures Text with the control's font inside a render context that is disposed
        /// afterwards. cellArea is not read, so the reported size does not depend on the column
        /// width.
        /// </summary>
        protected override void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
        {
            using (var renderContext = control.CreateRenderContext())
            {
                using (var font = control.GetFont())
                {
                    renderContext.SetFont(font);
                    var size = renderContext.MeasureText(Text);

                    contentWidth = size.Width;
                    contentHeight = size.Height;
                }
            }
        }

        public override void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
        {
            // ProgressName takes priority over Text even when empty, since ?? only skips null. An
            // empty ProgressName therefore draws nothing at all rather than falling back to Text.
            var text = (ProgressName ?? Text);
            
            if (!string.IsNullOrEmpty(text))
            {
                // The bar renderer needs a GDI+ Graphics, taken from the context's native object.
                var nativeContext = (Graphics)context.NativeContext;
                var color = Color ?? base.GetTextColor(rendererState);

                // The bar is drawn before the text so that the label sits on top of it. The bar
                // renderer throws where visual styles are off (always under Mono), so it is drawn
                // only where supported.
                if (ProgressName != null && ProgressBarRenderer.IsSupported)
                {
                    System.Drawing.Rectangle bounds;
                    
                    // The bar is the cell inset by Xpad on the left and right and by Ypad on the
                    // top and bottom. For example, a 100x30 cell at (10,20) with both pads set to
                    // 2 gives a 96x26 bar at (12,22).
                    bounds = new System.Drawing.Rectangle((int)(cellRectangle.X + Xpad), 
                                           (int)(cellRectangle.Y + Ypad),
                                           (int)cellRectangle.Width - (2 * (int)Xpad), 
                                           (int)cellRectangle.Height - (2 * (int)Ypad));
                    
                    ProgressBarRenderer.DrawHorizontalBar(nativeContext, bounds);

                    // The chunks use the same inset, with the width scaled by Progress and
                    // truncated toward zero, so 96 * 0.25 gives 24 pixels.
                    bounds = new System.Drawing.Rectangle((int)(cellRectangle.X + Xpad), 
                                           (int)(cellRectangle.Y + Ypad),
                                           (int)(((int)cellRectangle.Width - (2 * (int)Xpad)) * Progress), 
                                           (int)cellRectangle.Height - (2 * (int)Ypad));

                    ProgressBarRenderer.DrawHorizontalChunks(nativeContext, bounds);
                }
                
                        
                var size = context.MeasureText(text, cellRectangle);
                
                int x, y;
                UiHelpers.LayoutRectangle(new Rectangle(0, 0, size.Width, size.Height), cellRectangle.ToImmutable(), Xpad, Ypad, Xalign, Yalign, out x, out y);

                // Copies this renderer's colour, font, padding, alignment and ellipsizing so the
                // helper places and trims the text with the same settings.
                var textProps = new CellRendererTextProperties
                                {
                                    Color = color,
                                    Font = Font,
                                    Xpad = Xpad,
                                    Ypad = Ypad,
                                Xalign = Xalign,
                        Yalign = Yalign,
                                EllipsizeMode = EllipsizeMode
                                };
                
                CellRendererHelper.RenderText(context, control, text, textProps, backgroundRectangle, cellRectangle, clipRectangle, rendererState);
            }
        }

        /// <summary>
        /// No editor is created, so the cell is display-only.
        /// </summary>
        public override ICellEditor StartEditing(IRectangle cellArea)
        {
            return null;
        }

        public override object ClearValue { get { return null; } }
    }
}
