/*
 * Drives one SPI port from a small form and checks a transfer against what was sent. The
 * constructor opens SPI1 and sets its options, then each control's change handler writes the new
 * choice straight into the shared eSPI object. The Transfer button sends a fixed pattern, passes a
 * second buffer for the reply and reports each byte that differs.
 */
using System;
using System.Windows.Forms;
using Fentetor.Drivers.ConnectCore_MXF;

namespace Test_SPI_CCXMX5X
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Single eSPI instance shared by every handler; it must exist before any control event
        /// fires.
        /// </summary>
        private eSPI hSPI;
        private int i;    
        private int NumBytes;
        private UInt32 Frequency;
        /// <summary>
        /// Both transfer buffers have this size; NumBytes picks how many of their bytes are
        /// transferred and compared.
        /// </summary>
        private int nBufferSize = 100;

        public Form1()
        {
            InitializeComponent();

            hSPI = new eSPI(eSPI.SPIPort.SPI1);

            hSPI.BurstLength = eSPI.BurstLengthValue._8bits;
            hSPI.ChipSelect = eSPI.SPIChipSelect.CS0;
            hSPI.EnableLoopback = false;
            hSPI.UseDMA = false;

            // Setting these indexes raises the SelectedIndexChanged handlers, which write to hSPI,
            // so hSPI has to be created above first.
            cbBurstLength.SelectedIndex = 0;
            cbChipSelect.SelectedIndex = 0;            
            cbSSPOL.SelectedIndex = 0;
            cbMode.SelectedIndex = 0;
            cbDRCTL.SelectedIndex = 0;

            cbEnableLoopback.Checked = false;
            cbUseDMA.Checked = false;

            NumBytes = 100;
            nudBytes.Value = NumBytes;
            Frequency = 1;
            nudFrequency.Value = Frequency;

            hSPI.SelectPolarity = eSPI.SSPolarity.Low;
            hSPI.Mode = eSPI.SPIMode.Mode0;
            hSPI.DataReadyControl = default(eSPI.DRCTLvalue);
        }

        private void bTransfer_Click(object sender, EventArgs e)
        {         
            byte[] bufTx = new byte[nBufferSize];
            byte[] bufRx = new byte[nBufferSize];

            // Tx is filled with 1 and Rx with 0xFF, so any received byte left unwritten by the
            // transfer shows up as a mismatch.
            for (i = 0; i < nBufferSize; i++)
            {
                bufTx[i] = 1;
                bufRx[i] = 0xFF;
            }

            // The control holds MHz in the range 1 to 20; for example 20 gives a bit rate of
            // 20,000,000.
            hSPI.BitRate = Frequency * 1000000;
            hSPI.Transfer(ref bufTx, ref bufRx, NumBytes);

            for (i = 0; i < NumBytes; i++)
            {
                // One message box appears for each differing index, showing the sent and received
                // values.
                if (bufTx[i] != bufRx[i])
                    MessageBox.Show("Do not match(" + i + ")! " + bufTx[i] + " " + bufRx[i]);
            }
        }

        private void cbBurstLength_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbBurstLength.SelectedIndex == 0)
                hSPI.BurstLength = eSPI.BurstLengthValue._8bits;
            else if (cbBurstLength.SelectedIndex == 1)
                hSPI.BurstLength = eSPI.BurstLengthValue._16bits;
            else
                hSPI.BurstLength = eSPI.BurstLengthValue._32bits;
        }

        private void cbChipSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list index is cast directly, so items 0 to 3 depend on the enum values being in
            // the same order; cbMode and cbDRCTL use the same pattern.
            hSPI.ChipSelect = (eSPI.SPIChipSelect)cbChipSelect.SelectedIndex;
        }

        private void cbEnableLoopback_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbEnableLoopback.Checked)
                hSPI.EnableLoopback = true;
            else
                hSPI.EnableLoopback = false;
        }

        private void nudBytes_ValueChanged(object sender, EventArgs e)
        {
            NumBytes = (int) nudBytes.Value;
        }

        private void nudFrequency_ValueChanged(object sender, EventArgs e)
        {
            Frequency = (UInt32) nudFrequency.Value;
        }

        private void cbUseDMA_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbUseDMA.Checked)
                hSPI.UseDMA = true;
            else
                hSPI.UseDMA = false;
        }

        private void cbSSPOL_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbSSPOL.SelectedIndex == 0)
                hSPI.SelectPolarity = eSPI.SSPolarity.Low;
            else
                hSPI.SelectPolarity = eSPI.SSPolarity.High;
        }

        private void cbMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            hSPI.Mode = (eSPI.SPIMode)cbMode.SelectedIndex;
        }

        private void cbDRCTL_SelectedIndexChanged(object sender, EventArgs e)
        {
            hSPI.DataReadyControl = (eSPI.DRCTLvalue)cbDRCTL.SelectedIndex;
        }
    }
}
