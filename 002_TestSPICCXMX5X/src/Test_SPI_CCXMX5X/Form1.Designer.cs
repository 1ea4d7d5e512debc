namespace Test_SPI_CCXMX5X
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bTransfer = new System.Windows.Forms.Button();
            this.cbBurstLength = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbChipSelect = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbEnableLoopback = new System.Windows.Forms.CheckBox();
            this.nudBytes = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.nudFrequency = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.cbUseDMA = new System.Windows.Forms.CheckBox();
            this.cbSSPOL = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbMode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cbDRCTL = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bTransfer
            // 
            this.bTransfer.Location = new System.Drawing.Point(8, 108);
            this.bTransfer.Name = "bTransfer";
            this.bTransfer.Size = new System.Drawing.Size(127, 21);
            this.bTransfer.TabIndex = 0;
            this.bTransfer.Text = "Transfer";
            this.bTransfer.Click += new System.EventHandler(this.bTransfer_Click);
            // 
            // cbBurstLength
            // 
            this.cbBurstLength.Items.Add("8");
            this.cbBurstLength.Items.Add("16");
            this.cbBurstLength.Items.Add("32");
            this.cbBurstLength.Location = new System.Drawing.Point(231, 80);
            this.cbBurstLength.Name = "cbBurstLength";
            this.cbBurstLength.Size = new System.Drawing.Size(72, 23);
            this.cbBurstLength.TabIndex = 1;
            this.cbBurstLength.SelectedIndexChanged += new System.EventHandler(this.cbBurstLength_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(156, 83);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "BurstLength";
            // 
            // cbChipSelect
            // 
            this.cbChipSelect.Items.Add("0");
            this.cbChipSelect.Items.Add("1");
            this.cbChipSelect.Items.Add("2");
            this.cbChipSelect.Items.Add("3");
            this.cbChipSelect.Location = new System.Drawing.Point(231, 5);
            this.cbChipSelect.Name = "cbChipSelect";
            this.cbChipSelect.Size = new System.Drawing.Size(72, 23);
            this.cbChipSelect.TabIndex = 4;
            this.cbChipSelect.SelectedIndexChanged += new System.EventHandler(this.cbChipSelect_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(161, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "ChipSelect";
            // 
            // cbEnableLoopback
            // 
            this.cbEnableLoopback.Location = new System.Drawing.Point(5, 80);
            this.cbEnableLoopback.Name = "cbEnableLoopback";
            this.cbEnableLoopback.Size = new System.Drawing.Size(136, 20);
            this.cbEnableLoopback.TabIndex = 6;
            this.cbEnableLoopback.Text = "Enable Loopback";
            this.cbEnableLoopback.CheckStateChanged += new System.EventHandler(this.cbEnableLoopback_CheckStateChanged);
            // 
            // nudBytes
            // 
            this.nudBytes.Location = new System.Drawing.Point(8, 35);
            this.nudBytes.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBytes.Name = "nudBytes";
            this.nudBytes.Size = new System.Drawing.Size(72, 24);
            this.nudBytes.TabIndex = 7;
            this.nudBytes.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBytes.ValueChanged += new System.EventHandler(this.nudBytes_ValueChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(86, 39);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 20);
            this.label3.Text = "Bytes";
            // 
            // nudFrequency
            // 
            this.nudFrequency.Location = new System.Drawing.Point(8, 5);
            this.nudFrequency.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudFrequency.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudFrequency.Name = "nudFrequency";
            this.nudFrequency.Size = new System.Drawing.Size(46, 24);
            this.nudFrequency.TabIndex = 10;
            this.nudFrequency.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudFrequency.ValueChanged += new System.EventHandler(this.nudFrequency_ValueChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(60, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 20);
            this.label4.Text = "Frequency (MHz)";
            // 
            // cbUseDMA
            // 
            this.cbUseDMA.Location = new System.Drawing.Point(5, 62);
            this.cbUseDMA.Name = "cbUseDMA";
            this.cbUseDMA.Size = new System.Drawing.Size(100, 20);
            this.cbUseDMA.TabIndex = 12;
            this.cbUseDMA.Text = "Use DMA";
            this.cbUseDMA.CheckStateChanged += new System.EventHandler(this.cbUseDMA_CheckStateChanged);
            // 
            // cbSSPOL
            // 
            this.cbSSPOL.Items.Add("LOW");
            this.cbSSPOL.Items.Add("HIGH");
            this.cbSSPOL.Location = new System.Drawing.Point(231, 54);
            this.cbSSPOL.Name = "cbSSPOL";
            this.cbSSPOL.Size = new System.Drawing.Size(72, 23);
            this.cbSSPOL.TabIndex = 14;
            this.cbSSPOL.SelectedIndexChanged += new System.EventHandler(this.cbSSPOL_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(183, 57);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 20);
            this.label5.Text = "SSPOL";
            // 
            // cbMode
            // 
            this.cbMode.Items.Add("0");
            this.cbMode.Items.Add("1");
            this.cbMode.Items.Add("2");
            this.cbMode.Items.Add("3");
            this.cbMode.Location = new System.Drawing.Point(231, 28);
            this.cbMode.Name = "cbMode";
            this.cbMode.Size = new System.Drawing.Size(72, 23);
            this.cbMode.TabIndex = 21;
            this.cbMode.SelectedIndexChanged += new System.EventHandler(this.cbMode_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(187, 31);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 20);
            this.label6.Text = "Mode";
            // 
            // cbDRCTL
            // 
            this.cbDRCTL.Items.Add("Don\'t Care");
            this.cbDRCTL.Items.Add("Falling Edge");
            this.cbDRCTL.Items.Add("Low Level");
            this.cbDRCTL.Items.Add("RSV");
            this.cbDRCTL.Location = new System.Drawing.Point(202, 106);
            this.cbDRCTL.Name = "cbDRCTL";
            this.cbDRCTL.Size = new System.Drawing.Size(101, 23);
            this.cbDRCTL.TabIndex = 24;
            this.cbDRCTL.SelectedIndexChanged += new System.EventHandler(this.cbDRCTL_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(156, 109);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 20);
            this.label7.Text = "DRCTL";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(315, 138);
            this.Controls.Add(this.cbDRCTL);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cbMode);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cbSSPOL);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cbUseDMA);
            this.Controls.Add(this.nudFrequency);
            this.Controls.Add(this.nudBytes);
            this.Controls.Add(this.cbEnableLoopback);
            this.Controls.Add(this.cbChipSelect);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbBurstLength);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bTransfer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Name = "Form1";
            this.Text = "Test_SPI";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bTransfer;
        private System.Windows.Forms.ComboBox cbBurstLength;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbChipSelect;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbEnableLoopback;
        private System.Windows.Forms.NumericUpDown nudBytes;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudFrequency;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cbUseDMA;
        private System.Windows.Forms.ComboBox cbSSPOL;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbMode;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cbDRCTL;
        private System.Windows.Forms.Label label7;
    }
}
