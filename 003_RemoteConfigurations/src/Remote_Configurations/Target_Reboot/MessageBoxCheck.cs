using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Target_Reboot
{
	/// <summary>
	/// Asks before rebooting the remote device, with a check box not to ask again.
	/// </summary>
	public class MessageBoxCheck : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LQuestion;
		private System.Windows.Forms.CheckBox CBDontAsk;
		private System.Windows.Forms.Button BYes;
		private System.Windows.Forms.Button BNo;
		/// <summary>
		/// Must be set before Yes is clicked. BYes_Click calls it directly.
		/// </summary>
		public reboot ta_reboot;

		public MessageBoxCheck(string ip)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LQuestion.Text="Do you want to reboot the remote device " + ip + "?";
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
            this.LQuestion = new System.Windows.Forms.Label();
            this.CBDontAsk = new System.Windows.Forms.CheckBox();
            this.BYes = new System.Windows.Forms.Button();
            this.BNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LQuestion
            // 
            this.LQuestion.Location = new System.Drawing.Point(12, 9);
            this.LQuestion.Name = "LQuestion";
            this.LQuestion.Size = new System.Drawing.Size(276, 32);
            this.LQuestion.TabIndex = 0;
            this.LQuestion.Text = "label1";
            // 
            // CBDontAsk
            // 
            this.CBDontAsk.AutoSize = true;
            this.CBDontAsk.Location = new System.Drawing.Point(15, 48);
            this.CBDontAsk.Name = "CBDontAsk";
            this.CBDontAsk.Size = new System.Drawing.Size(99, 17);
            this.CBDontAsk.TabIndex = 1;
            this.CBDontAsk.Text = "Don\'t ask again";
            // 
            // BYes
            // 
            this.BYes.Location = new System.Drawing.Point(132, 72);
            this.BYes.Name = "BYes";
            this.BYes.Size = new System.Drawing.Size(75, 23);
            this.BYes.TabIndex = 2;
            this.BYes.Text = "Yes";
            this.BYes.Click += new System.EventHandler(this.BYes_Click);
            // 
            // BNo
            // 
            this.BNo.Location = new System.Drawing.Point(213, 72);
            this.BNo.Name = "BNo";
            this.BNo.Size = new System.Drawing.Size(75, 23);
            this.BNo.TabIndex = 3;
            this.BNo.Text = "No";
            this.BNo.Click += new System.EventHandler(this.BNo_Click);
            // 
            // MessageBoxCheck
            // 
            this.AcceptButton = this.BYes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BNo;
            this.ClientSize = new System.Drawing.Size(300, 107);
            this.Controls.Add(this.LQuestion);
            this.Controls.Add(this.CBDontAsk);
            this.Controls.Add(this.BYes);
            this.Controls.Add(this.BNo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxCheck";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Target Reboot";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void BYes_Click(object sender, System.EventArgs e)
		{
			// The choice is stored before the reset starts, so later Exec calls go straight to
			// Start_reset.
			Connect.reboot_checked = CBDontAsk.Checked;
			ta_reboot.Start_reset();
			this.Close();
		}

		private void BNo_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
