/*
 * Shows a title and a content text in a borderless, top-most form that uses the system info
 * colors, laid out by docked labels rather than custom drawing. The Title and ContentText setters
 * act only when the new text differs by ordinal comparison. Depending on whether the new text is
 * blank, they add the matching label to the form or remove it. FitToContents switches auto-sizing
 * of the form and of the content panel together.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;


#endregion


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.ToolTip
{
	public class ToolTipForm : Form
	{
		private Label titleLabel;
		private Panel contentPanel;
		private Label contentLabel;

		private void InitializeComponent()
		{
			this.titleLabel = new System.Windows.Forms.Label();
			this.contentPanel = new System.Windows.Forms.Panel();
			this.contentLabel = new System.Windows.Forms.Label();
			this.contentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.AutoSize = true;
			this.titleLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.Location = new System.Drawing.Point(3, 3);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(32, 13);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "Title";
			// 
			// contentPanel
			// 
			this.contentPanel.AutoSize = true;
			this.contentPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.contentPanel.Controls.Add(this.contentLabel);
			this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentPanel.Location = new System.Drawing.Point(3, 16);
			this.contentPanel.Name = "contentPanel";
			this.contentPanel.Size = new System.Drawing.Size(270, 234);
			this.contentPanel.TabIndex = 1;
			// 
			// contentLabel
			// 
			this.contentLabel.AutoSize = true;
			this.contentLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentLabel.Location = new System.Drawing.Point(0, 0);
			this.contentLabel.Name = "contentLabel";
			this.contentLabel.Size = new System.Drawing.Size(44, 13);
			this.contentLabel.TabIndex = 0;
			this.contentLabel.Text = "Content";
			// 
			// ToolTipForm
			// 
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.SystemColors.Info;
			this.ClientSize = new System.Drawing.Size(276, 253);
			this.ControlBox = false;
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.titleLabel);
			this.ForeColor = System.Drawing.SystemColors.InfoText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ToolTipForm";
			this.Padding = new System.Windows.Forms.Padding(3);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.contentPanel.ResumeLayout(false);
			this.contentPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		/// <summary>
		/// Both fields start as empty strings, so the null assignments in the constructor count as
		/// changes and run the setters.
		/// </summary>
		string title       = string.Empty;
		string contentText = string.Empty;


		public ToolTipForm()
		{
			this.InitializeComponent();

			// Null differs from the empty field, so the setter clears the label's text. Because
			// InitializeComponent added titleLabel to the form, the setter then removes it, and a
			// new form shows no title row.
			this.Title       = null;
			this.ContentText = null;
		}

		public bool FitToContents
		{
			get
			{
				return this.AutoSize;
			}
			set
			{
				// Layout is suspended so that the form and the panel are resized together in one
				// pass.
				try
				{
					this.SuspendLayout();
					this.AutoSize = value;
					this.contentPanel.AutoSize = value;
				}
				finally
				{
					this.ResumeLayout(true);
				}
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if (!string.Equals(value, this.title, StringComparison.Ordinal))
				{
					this.title = value;
					this.titleLabel.Text = this.title;

					if (!string.IsNullOrWhiteSpace(this.title))
					{
						if (this.titleLabel.Parent == null)
						{
							try
							{
								this.SuspendLayout();
								this.Controls.Add(this.titleLabel);
								this.titleLabel.Show();
							}
							finally
							{
								this.ResumeLayout(true);
							}
						}
					}
					else if (object.ReferenceEquals(this.titleLabel.Parent, this))
					{
						try
						{
							this.SuspendLayout();
							this.titleLabel.Hide();
							this.Controls.Remove(this.titleLabel);
						}
						finally
						{
							this.ResumeLayout(true);
						}
					}
				}
			}
		}

		public string ContentText
		{
			get
			{
				return this.contentText;
			}
			set
			{
				if (!string.Equals(value, this.contentText, StringComparison.Ordinal))
				{
					this.contentText = value;
					this.contentLabel.Text = this.contentText;

					if (!string.IsNullOrWhiteSpace(this.contentText))
					{
						if (this.contentLabel.Parent == null)
						{
							try
							{
								this.SuspendLayout();
								this.Controls.Add(this.contentLabel);
								this.titleLabel.Show();
							}
							finally
							{
								this.ResumeLayout(true);
							}
						}
					}
					else if (object.ReferenceEquals(this.contentLabel.Parent, this))
					{
						try
						{
							this.SuspendLayout();
							this.contentLabel.Hide();
							this.Controls.Remove(this.contentLabel);
						}
						finally
						{
							this.ResumeLayout(true);
						}
					}
				}
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			var size = this.ClientSize;
			// Subtracting one from width and height keeps the right and bottom border lines inside
			// the client area, because DrawRectangle covers one pixel more than the given size.
			e.Graphics.DrawRectangle(SystemPens.InfoText, 0, 0, size.Width - 1, size.Height - 1);
		}
	}
}
