/*
 * Shows a small borderless window, centred on screen, with an icon and a status line that the
 * installer rewrites as it works; new text appears only when the caller lets the message loop run,
 * as ToolBoxInstaller does with Application.DoEvents.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalratra
{
	public class Progress : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		public Progress()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Progress));
			this.lblStatus = new System.Windows.Forms.Label();
			this.pic = new System.Windows.Forms.PictureBox();
			this.panel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(59, 22);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(186, 13);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.Text = "Initializing DalratraComponents Toolbox Installer...";
			// 
			// pic
			// 
			this.pic.Image = ((System.Drawing.Image)(resources.GetObject("pic.Image")));
			this.pic.Location = new System.Drawing.Point(20, 20);
			this.pic.Name = "pic";
			this.pic.Size = new System.Drawing.Size(34, 22);
			this.pic.TabIndex = 1;
			this.pic.TabStop = false;
			// 
			// panel
			// 
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel.Controls.Add(this.lblStatus);
			this.panel.Controls.Add(this.pic);
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(370, 62);
			this.panel.TabIndex = 2;
			// 
			// Progress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(370, 62);
			this.Controls.Add(this.panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Progress";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Progress";
			((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private Label lblStatus;
		private PictureBox pic;
		private Panel panel;


		public void SetStatus(string str)
		{
			lblStatus.Text = str;
		}
	}
}
