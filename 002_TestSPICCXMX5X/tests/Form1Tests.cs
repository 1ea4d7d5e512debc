using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Fentetor.Drivers.ConnectCore_MXF;
using Test_SPI_CCXMX5X;
using Xunit;

namespace Test_SPI.Tests
{
    // The Test_SPI window on the stand-in board (stubs/WindowsCE); runs under xvfb-run
    public class Form1Tests
    {
        /// <summary>
        /// Expected values: frequency 5 gives BitRate 5000000. The indexes map to 32-bit bursts,
        /// CS1, Mode3, High polarity and LowLevel DRCTL. No message box means no byte differed.
        /// </summary>
        [Fact]
        public void Transfer_WithLoopback_SendsTheWindowsSettingsAndReportsNoMismatch()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                ((CheckBox)form.Controls["cbEnableLoopback"]).CheckState = CheckState.Checked;
                ((NumericUpDown)form.Controls["nudBytes"]).Value = 37;
                ((NumericUpDown)form.Controls["nudFrequency"]).Value = 5;
                ((ComboBox)form.Controls["cbBurstLength"]).SelectedIndex = 2;
                ((ComboBox)form.Controls["cbChipSelect"]).SelectedIndex = 1;
                ((ComboBox)form.Controls["cbMode"]).SelectedIndex = 3;
                ((ComboBox)form.Controls["cbSSPOL"]).SelectedIndex = 1;
                ((ComboBox)form.Controls["cbDRCTL"]).SelectedIndex = 2;

                Assert.Empty(ClickTransfer(form));

                // hSPI is read by reflection, so renaming that private field breaks this test.
                eSPI spi = (eSPI)typeof(Form1).GetField("hSPI", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(eSPI.BurstLengthValue._32bits, spi.BurstLength);
                Assert.Equal(eSPI.SPIChipSelect.CS1, spi.ChipSelect);
                Assert.Equal(eSPI.SPIMode.Mode3, spi.Mode);
                Assert.Equal(eSPI.SSPolarity.High, spi.SelectPolarity);
                Assert.Equal(eSPI.DRCTLvalue.LowLevel, spi.DataReadyControl);
                Assert.Equal(5000000u, spi.BitRate);
            }
        }

        [Fact]
        public void Transfer_WithoutLoopback_ReportsEachByteThatDiffers()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                ((NumericUpDown)form.Controls["nudBytes"]).Value = 3;

                List<Form> boxes = ClickTransfer(form);
                Assert.Equal(3, boxes.Count);
                // Mono's message box keeps its text in msgbox_text
                Assert.Equal("Do not match(2)! 1 255", boxes[2].GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boxes[2]));
            }
        }

        // Clicks Transfer and closes each message box the window opens, returning the forms closed
        private static List<Form> ClickTransfer(Form1 form)
        {
            List<Form> boxes = new List<Form>();
            // Message boxes are modal and PerformClick does not return until they close. This
            // WinForms timer ticks inside their message loop and closes each one.
            using (Timer closer = new Timer())
            {
                closer.Interval = 50;
                // Forms already seen are skipped, because a closing box can still be listed on the
                // next tick.
                closer.Tick += delegate
                {
                    foreach (Form open in Cast(Application.OpenForms))
                    {
                        if (open != form && !boxes.Contains(open))
                        {
                            boxes.Add(open);
                            open.Close();
                        }
                    }
                };
                closer.Start();
                ((Button)form.Controls["bTransfer"]).PerformClick();
                // Lets any pending ticks run after the click returns.
                Application.DoEvents();
            }
            return boxes;
        }

        /// <summary>
        /// Copies the collection, so closing forms while iterating does not change what is being
        /// iterated.
        /// </summary>
        private static List<Form> Cast(FormCollection forms)
        {
            List<Form> list = new List<Form>();
            foreach (Form f in forms)
            {
                list.Add(f);
            }
            return list;
        }
    }
}
