/*
 * Turns menu, button, key and checkbox events on the main form into calls on bltTofApiExt_.
 * Register handlers use read-modify-write so that only one element of a register changes, and they
 * report failures through signalControlInterfaceBad. Frame-mode failures are shown in a message
 * box instead. The device-info query runs on a worker thread and marshals its dialogs back to the
 * UI thread with Invoke. Save requests only set a counter and release framesImageDataSemaphore_,
 * leaving the saving itself to whichever thread waits on that semaphore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Imaging;
using Blt_Tof_Api_Ext;
using EvdeLix.Properties;

namespace EvdeLix
{
    public partial class EvdeLixForm : Form, WindowInterface
    {
        private static int PAINT_INTERVAL_AVERAGE_WINDOW_LEN = 30;

        /// <summary>
        /// Each register is read only when registerNameToRegisterAddress returns a non-negative
        /// address, so a negative result skips that register silently. A failed first read still
        /// lets the second one run.
        /// </summary>
        private void bttnExposureGet_Click(object sender, EventArgs e)
        {
            if (bltTofApiExt_.registerNameToRegisterAddress(BltTofRegister.RegisterName.HDR_MODE) >= 0)
            {
                Status status = bltTofApiExt_.readRegister(BltTofRegister.RegisterName.HDR_MODE);
                if (status != Status.STATUS_OK) signalControlInterfaceBad();
            }
            if (bltTofApiExt_.registerNameToRegisterAddress(BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0) >= 0)
            {
                Status status = bltTofApiExt_.readRegister(BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0);
                if (status != Status.STATUS_OK) signalControlInterfaceBad();
            }
        }

        /// <summary>
        /// Read-modify-write: the register is read whole, only element 3 is set to 1 or 0 from the
        /// checkbox, and the same register object is written back so its other elements keep their
        /// read values. If the read fails, nothing is written.
        /// </summary>
        private void cbAec_CheckedChanged(object sender, EventArgs e)
        {
            BltTofRegister register;
            Status status = bltTofApiExt_.readRegister(BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0, out register, 1.5);
            if (status == Status.STATUS_OK)
            {
                if (cbAec.Checked) register[3] = 1;
                else register[3] = 0;
                status = bltTofApiExt_.writeRegister(register);
                if (status != Status.STATUS_OK)
                {
                    signalControlInterfaceBad();
                    return;
                }
            }
            else
            {
                signalControlInterfaceBad();
                return;
            }
        }

        /// <summary>
        /// Same read-modify-write as the AEC handler, but on HDR_MODE and element 1. A failed read
        /// leaves the register untouched.
        /// </summary>
        private void cbHdr_CheckedChanged(object sender, EventArgs e)
        {
            BltTofRegister register;
            Status status = bltTofApiExt_.readRegister(BltTofRegister.RegisterName.HDR_MODE, out register, 1.5);
            if (status == Status.STATUS_OK)
            {
                if (cbHdr.Checked) register[1] = 1;
                else register[1] = 0;
                status = bltTofApiExt_.writeRegister(register);
                if (status != Status.STATUS_OK)
                {
                    signalControlInterfaceBad();
                    return;
                }
            }
            else
            {
                signalControlInterfaceBad();
                return;
            }
        }

        /// <summary>
        /// Keys.Enter and Keys.Return have the same value, so either test matches the Enter key.
        /// The matching row's Set button is passed as sender so the shared handler can tell which
        /// row to use; EventArgs is null, so that handler must not rely on it.
        /// </summary>
        private void tbCustomRegValue0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegSet_Click(bttnCustomRegSet0, null);
            }
        }

        private void tbCustomRegValue1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegSet_Click(bttnCustomRegSet1, null);
            }
        }

        private void tbCustomRegValue2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegSet_Click(bttnCustomRegSet2, null);
            }
        }

        private void tbCustomRegValue3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegSet_Click(bttnCustomRegSet3, null);
            }
        }

        /// <summary>
        /// Enter in an address box triggers the Get button of the same row, mirroring the value
        /// boxes, which trigger Set.
        /// </summary>
        private void tbCustomRegAddr0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegGet_Click(bttnCustomRegGet0, null);
            }
        }

        private void tbCustomRegAddr1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegGet_Click(bttnCustomRegGet1, null);
            }
        }

        private void tbCustomRegAddr2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegGet_Click(bttnCustomRegGet2, null);
            }
        }

        private void tbCustomRegAddr3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnCustomRegGet_Click(bttnCustomRegGet3, null);
            }
        }

        /// <summary>
        /// Both sender and EventArgs are null here, so bttnTintSet_Click must not depend on either.
        /// </summary>
        private void tbTint_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnTintSet_Click(null, null);
            }
        }

        /// <summary>
        /// Same forwarding as tbTint_KeyDown, passing null for both arguments.
        /// </summary>
        private void tbFrameRate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                bttnFrameRateSet_Click(null, null);
            }
        }

        private void itemSensorInfo_Click(object sender, EventArgs e)
        {
            // Without a connection the query is not attempted. The user only gets a prompt.
            if (!bltTofApiExt_.isConnected)
            {
                MessageBox.Show("Press 'Connect' first, please");
                return;
            }

            // The query runs on a new thread so the form stays responsive while getDeviceInfo
            // waits on the device. Every MessageBox goes through Invoke, which blocks this thread
            // until the dialog is closed.
            ThreadStart threadStart = delegate()
            {
                // If getDeviceInfo fails, its status is shown instead of the fields.
                BltTofApiExt.DeviceInfo deviceInfo;
                Status status = bltTofApiExt_.getDeviceInfo(out deviceInfo);
                if (status != Status.STATUS_OK)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        MessageBox.Show("getDeviceInfo returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    return;
                }
                // Labels are padded to 30 characters, e.g. "Serial number:" (14 chars) gets 16
                // trailing spaces. Null addresses and zero ports count as absent and are left out
                // of the text.
                string msg = "";
                msg += "Device information:" + Environment.NewLine;
                int stringAlignWidth = 30;
                // Device type is printed as lowercase hex, so a value of 26 shows as "0x1a".
                msg += "Device type:".PadRight(stringAlignWidth) + "0x" + ((int)deviceInfo.deviceType).ToString("x") + Environment.NewLine;
                if (deviceInfo.productOrderNumber != null) msg += "Product order number:".PadRight(stringAlignWidth) + deviceInfo.productOrderNumber + Environment.NewLine;
                msg += "Serial number:".PadRight(stringAlignWidth) + deviceInfo.serialNumber.ToString() + Environment.NewLine;
                // Produces text like "v1.2.3" from the major, minor and NonFunc fields, in that
                // order.
                msg += "Firmware version:".PadRight(stringAlignWidth) + "v" + deviceInfo.firmwareVersionMajor + "." + deviceInfo.firmwareVersionMinor + "." + deviceInfo.firmwareVersionNonFunc + Environment.NewLine;
                msg += Environment.NewLine;
                if (deviceInfo.deviceIpAddr != null) msg += "TCP device address:".PadRight(stringAlignWidth) + deviceInfo.deviceIpAddr.ToString() + Environment.NewLine;
                if (deviceInfo.subnetMask != null) msg += "Subnet mask:".PadRight(stringAlignWidth) + deviceInfo.subnetMask.ToString() + Environment.NewLine;
                if (deviceInfo.tcpControlPort != 0) msg += "TCP control port:".PadRight(stringAlignWidth) + deviceInfo.tcpControlPort.ToString() + Environment.NewLine;
                if (deviceInfo.tcpDataPort != 0) msg += "TCP data port:".PadRight(stringAlignWidth) + deviceInfo.tcpDataPort.ToString() + Environment.NewLine;
                if (deviceInfo.udpDataIpAddr != null) msg += "UDP data IP address:".PadRight(stringAlignWidth) + deviceInfo.udpDataIpAddr.ToString() + Environment.NewLine;
                if (deviceInfo.udpDataPort != 0) msg += "UDP data port:".PadRight(stringAlignWidth) + deviceInfo.udpDataPort.ToString() + Environment.NewLine;
                if (deviceInfo.udpControlIpAddr != null) msg += "UDP control IP address:".PadRight(stringAlignWidth) + deviceInfo.udpControlIpAddr.ToString() + Environment.NewLine;
                if (deviceInfo.udpControlPort != 0) msg += "UDP control port:".PadRight(stringAlignWidth)+deviceInfo.udpControlPort.ToString() + Environment.NewLine;
                this.Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(msg);
                });
            };
            new Thread(threadStart).Start();
        }

        /// <summary>
        /// Builds and shows a modal single-line prompt. value supplies the initial text and must
        /// not be null. On return, value always holds the text box contents, even after Cancel, so
        /// callers must check the returned DialogResult before using it.
        /// </summary>
        private static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();
            form.Text = title;
            label.Text = promptText;
            textBox.Text = value.ToString();
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;
            // Layout is stacked vertically: label at y=20, text box 20 px below the label's
            // bottom, and both buttons 10 px below the text box.
            label.Location = new Point(9, 20);
            label.AutoSize = true;
            label.Refresh();
            textBox.SetBounds(9, label.Bottom + 20, 372, 20);
            buttonOk.Location = new Point(228, textBox.Bottom + 10);
            buttonCancel.Location = new Point(309, textBox.Bottom + 10);
            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            form.ClientSize = new Size(396, 157);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Client width becomes the larger of 300 and the label's right edge plus 10, e.g. a
            // label ending at 450 gives 460, and a short label gives 300.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // AcceptButton and CancelButton let Enter and Escape close the dialog with OK and
            // Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            DialogResult dialogResult = form.ShowDialog();
            // The text is read before Dispose, since the text box is disposed along with the form.
            value = textBox.Text;
            form.Dispose();
            return dialogResult;
        }

        private void itemSetOffset_Click(object sender, EventArgs e)
        {
            float offset = 0;
            // The current offset pre-fills the prompt. If the read fails the interface is flagged,
            // but the dialog still opens showing 0.
            Status status = bltTofApiExt_.getGlobalOffset(ref offset);
            if (status != Status.STATUS_OK) signalControlInterfaceBad();

            string str = offset.ToString();
            DialogResult dialogResult = InputBox("Set the new global offset", "This is the current global offset", ref str);
            if (dialogResult != DialogResult.OK) return;

            try
            {
                // Convert.ToSingle parses with the current culture, so the decimal separator must
                // match the user's locale.
                offset = Convert.ToSingle(str);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enter a valid offset, please." + Environment.NewLine + "(Message: " + ex.Message + ")", "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On a parse error the whole handler runs again, re-reading the device offset. The
                // prompt therefore shows the device value, not the rejected text. Each retry adds
                // a nested call, and Cancel ends the chain.
                itemSetOffset_Click(null, null);
                return;
            }

            status = bltTofApiExt_.setGlobalOffset(offset);
            if (status != Status.STATUS_OK) signalControlInterfaceBad();
        }

        private void itemSavePng_Click(object sender, EventArgs e)
        {
            // The counter is set before Release, so a thread woken by the semaphore already sees
            // the request.
            savePng_ = 1;
            framesImageDataSemaphore_.Release();
        }

        private void itemSaveJpeg_Click(object sender, EventArgs e)
        {
            saveJpeg_ = 1;
            framesImageDataSemaphore_.Release();
        }

        private void itemSave100Pngs_Click(object sender, EventArgs e)
        {
            // Same as the single-PNG request, but with a count of 100.
            savePng_ = 100;
            framesImageDataSemaphore_.Release();
        }

        /// <summary>
        /// Frame-mode failures are reported with a message box rather than
        /// signalControlInterfaceBad, so the interface is not flagged as bad. This item selects
        /// FrameMode.Auto.
        /// </summary>
        private void itemSetCurrentConfig_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.Auto);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetDistAmp_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.DistAmp);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetDistAmpFlags_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.DistAmpFlags);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetXYZ_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.XYZ);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetXYZAmp_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.XYZAmp);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetDistAmpColor_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.DistAmpColor);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void itemSetXYZAmpFlags_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.setFrameMode(FrameMode.XYZAmpFlags);
            if (status != Status.STATUS_OK) MessageBox.Show("setFrameMode returned: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Records the checkbox state in slot 0 of cbCustomRegsChecked_. The cast assumes sender is
        /// a CheckBox, so the handler must not be called with a null or non-CheckBox sender.
        /// </summary>
        private void cbCustomRegHex0_CheckedChanged(object sender, EventArgs e)
        {
            cbCustomRegsChecked_[0] = ((CheckBox)sender).Checked;
        }

        /// <summary>
        /// Same as the row-0 handler, for slot 1.
        /// </summary>
        private void cbCustomRegHex1_CheckedChanged(object sender, EventArgs e)
        {
            cbCustomRegsChecked_[1] = ((CheckBox)sender).Checked;
        }

        /// <summary>
        /// Same as the row-0 handler, for slot 2.
        /// </summary>
        private void cbCustomRegHex2_CheckedChanged(object sender, EventArgs e)
        {
            cbCustomRegsChecked_[2] = ((CheckBox)sender).Checked;
        }

        /// <summary>
        /// Same as the row-0 handler, for slot 3.
        /// </summary>
        private void cbCustomRegHex3_CheckedChanged(object sender, EventArgs e)
        {
            cbCustomRegsChecked_[3] = ((CheckBox)sender).Checked;
        }
    }
}
