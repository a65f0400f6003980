/*
 * Shows a picture, a label and a combo box in one row on a tool strip by placing them in an
 * auto-sized FlowLayoutPanel that the ToolStripControlHost base hosts, with each part exposed as a
 * property for callers to fill.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls
{
    public class ToolStripComboBoxWithLabel : ToolStripControlHost
    {
        public PictureBox Picture { get; protected set; }

        public Label Label { get; protected set; }

        public ComboBox ComboBox { get; protected set; }

        /// <summary>
        /// The panel given to the base becomes the host's Control, which is why the cast below
        /// succeeds.
        /// </summary>
        public ToolStripComboBoxWithLabel() : base(new FlowLayoutPanel() { AutoSize = true })
        {
            Picture = new PictureBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                BackgroundImageLayout = ImageLayout.Center
            };

            Label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 0, 3, 0)
            };

            ComboBox = new ComboBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                Margin = new Padding(0, 3, 0, 0)
            };

            var panel = (FlowLayoutPanel)Control;

            // With the panel's default left-to-right flow, the order of these adds sets the order
            // on screen: picture, label, then combo box.
            panel.Controls.Add(Picture);
            panel.Controls.Add(Label);
            panel.Controls.Add(ComboBox);
        }
    }
}
