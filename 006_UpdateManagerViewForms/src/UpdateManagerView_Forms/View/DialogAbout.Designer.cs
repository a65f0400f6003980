namespace UpdateManagerView_Forms.View{
	partial class DialogAbout{
		private System.ComponentModel.IContainer components=null;

		private void InitializeComponent(){
			System.ComponentModel.ComponentResourceManager resources=new global::System.ComponentModel.ComponentResourceManager(typeof(DialogAbout));
			this.panelProperty=new System.Windows.Forms.Panel();
			this.labelApplication=new System.Windows.Forms.Label();
			this.labelWritten=new System.Windows.Forms.Label();
			this.labelCopyright=new System.Windows.Forms.Label();
			this.pictureBoxElveRo=new System.Windows.Forms.PictureBox();
			this.buttonOk=new System.Windows.Forms.Button();
			this.labelVersion=new System.Windows.Forms.Label();
			this.panelProperty.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxElveRo)).BeginInit();
			this.SuspendLayout();
			// 
			// panelProperty
			// 
			this.panelProperty.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.panelProperty.Controls.Add(this.labelVersion);
			this.panelProperty.Controls.Add(this.labelApplication);
			this.panelProperty.Controls.Add(this.labelCopyright);
			this.panelProperty.Controls.Add(this.labelWritten);
			this.panelProperty.Location=new System.Drawing.Point(12,94);
			this.panelProperty.Margin=new System.Windows.Forms.Padding(0,12,0,12);
			this.panelProperty.Name="panelProperty";
			this.panelProperty.Padding=new System.Windows.Forms.Padding(12);
			this.panelProperty.Size=new System.Drawing.Size(293,97);
			this.panelProperty.TabIndex=0;
			// 
			// labelApplication
			// 
			this.labelApplication.AutoSize=true;
			this.labelApplication.Location=new System.Drawing.Point(12,12);
			this.labelApplication.Margin=new System.Windows.Forms.Padding(0);
			this.labelApplication.Name="labelApplication";
			this.labelApplication.Size=new System.Drawing.Size(79,13);
			this.labelApplication.TabIndex=0;
			this.labelApplication.Text="Application: {0}";
			// 
			// labelWritten
			// 
			this.labelWritten.AutoSize=true;
			this.labelWritten.Location=new System.Drawing.Point(12,52);
			this.labelWritten.Margin=new System.Windows.Forms.Padding(0);
			this.labelWritten.Name="labelWritten";
			this.labelWritten.Size=new System.Drawing.Size(75,13);
			this.labelWritten.TabIndex=0;
			this.labelWritten.Text="Written by: {0}";
			// 
			// labelCopyright
			// 
			this.labelCopyright.AutoSize=true;
			this.labelCopyright.Location=new System.Drawing.Point(12,32);
			this.labelCopyright.Margin=new System.Windows.Forms.Padding(0);
			this.labelCopyright.Name="labelCopyright";
			this.labelCopyright.Size=new System.Drawing.Size(21,13);
			this.labelCopyright.TabIndex=0;
			this.labelCopyright.Text="{0}";
			// 
			// pictureBoxElveRo
			// 
			this.pictureBoxElveRo.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxElveRo.BackColor=System.Drawing.Color.White;
			this.pictureBoxElveRo.Image=((System.Drawing.Image)(resources.GetObject("pictureBoxElveRo.Image")));
			this.pictureBoxElveRo.Location=new System.Drawing.Point(12,12);
			this.pictureBoxElveRo.Margin=new System.Windows.Forms.Padding(0);
			this.pictureBoxElveRo.Name="pictureBoxElveRo";
			this.pictureBoxElveRo.Size=new System.Drawing.Size(293,70);
			this.pictureBoxElveRo.SizeMode=System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxElveRo.TabIndex=0;
			this.pictureBoxElveRo.TabStop=false;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult=System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location=new System.Drawing.Point(230,203);
			this.buttonOk.Margin=new System.Windows.Forms.Padding(0);
			this.buttonOk.Name="buttonOk";
			this.buttonOk.Size=new System.Drawing.Size(75,23);
			this.buttonOk.TabIndex=0;
			this.buttonOk.Text="OK";
			this.buttonOk.UseVisualStyleBackColor=true;
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize=true;
			this.labelVersion.Location=new System.Drawing.Point(12,72);
			this.labelVersion.Margin=new System.Windows.Forms.Padding(0);
			this.labelVersion.Name="labelVersion";
			this.labelVersion.Size=new System.Drawing.Size(62,13);
			this.labelVersion.TabIndex=1;
			this.labelVersion.Text="Version: {0}";
			// 
			// DialogAbout
			// 
			this.AcceptButton=this.buttonOk;
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F,13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize=true;
			this.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.CancelButton=this.buttonOk;
			this.ClientSize=new System.Drawing.Size(317,238);
			this.ControlBox=false;
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.pictureBoxElveRo);
			this.Controls.Add(this.panelProperty);
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name="DialogAbout";
			this.Padding=new System.Windows.Forms.Padding(12);
			this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text="About Update Manager";
			this.panelProperty.ResumeLayout(false);
			this.panelProperty.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxElveRo)).EndInit();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Panel panelProperty;
		private System.Windows.Forms.Label labelApplication;
		private System.Windows.Forms.Label labelWritten;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.PictureBox pictureBoxElveRo;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Label labelVersion;
	}
}
