/*
 * Drives the live display side of the main window: a background loop turns a selected pixel
 * rectangle into per-channel statistics, mouse handlers on the two picture boxes turn cursor
 * positions into pixel coordinates and the selection corners, and control handlers push user
 * choices into fields and persisted Settings. The four corner fields mouseDownPosX_/Y_ and
 * mouseUpPosX_/Y_ are written by the mouse handlers on the UI thread and read by the statistics
 * loop on another thread, with -1 meaning no selection. Several handlers end by releasing
 * framesImageDataSemaphore_ to trigger an image update. Label text goes back to the UI thread
 * through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Blt_Tof_Api_Ext;

using EvdeLix.Properties;


namespace EvdeLix
{
    public partial class EvdeLixForm : Form, WindowInterface
    {
        #region Statistics calculations
        
        /// <summary>
        /// Runs forever on its own thread and ends only when a ThreadAbortException arrives, which
        /// is caught and turned into a plain return. Every 1.5 seconds it rebuilds one line per
        /// channel pair for the average and standard deviation labels.
        /// </summary>
        public void calcStatisticsRunFunction()
        {
            try
            {
                while (true)
                {
                    // The pause sets the refresh rate of the statistics labels and keeps the loop
                    // from spinning on the frame API.
                    Thread.Sleep(1500);

                    // Each message accumulates one line per channel pair; starting from empty lets
                    // the code tell the first line from later ones when adding line breaks.
                    string newAveragesMsg = "";
                    string newStdDevsMsg = "";

                    // The corners are copied into locals so that the rest of the pass works with
                    // these values even if the mouse handlers change the fields while it runs.
                    int mdpX = mouseDownPosX_;
                    int mdpY = mouseDownPosY_;
                    int mupX = mouseUpPosX_;
                    int mupY = mouseUpPosY_;

                    // Any corner still at -1 means no click or selection exists; nothing is
                    // computed and the labels keep their previous text.
                    if (mdpX != -1 && mdpY != -1 && mupX != -1 && mupY != -1)
                    {
                        // calc statistics using the last element(s)
                        BltTofApiFrameExt frameExt = bltTofApiExt_.getStatistics(statisticsWindowSize_);
                        // With a null result the labels are left untouched for this pass and the
                        // loop just waits for the next one.
                        if (frameExt != null)
                        {
                            // Channels come in pairs: an even index holds the values and the
                            // following odd index holds their standard deviations. With 6 channels
                            // this loop runs 3 times, for index pairs (0,1), (2,3) and (4,5); an
                            // odd trailing channel is ignored.
                            for (var channelNr = 0; channelNr < frameExt.channelExts.Count / 2; channelNr++)
                            {
                                var channelData = frameExt.channelExts[2 * channelNr];
                                var channelStddevData = frameExt.channelExts[2 * channelNr + 1];
                                // The data must reach the bottom-right corner, whose flat index is
                                // mupX + mupY * xRes, and the down corner must not lie right of or
                                // below the up corner. Example: xRes 160 and up corner (10, 2)
                                // need more than 330 values.
                                if (channelData.data.Count > mupX + mupY * channelData.xRes
                                && mdpX <= mupX && mdpY <= mupY)
                                {
                                    // A line break goes in front of every line except the first,
                                    // so the label holds exactly one line per channel pair with no
                                    // trailing break.
                                    if (newAveragesMsg != "")
                                    {
                                        newAveragesMsg += Environment.NewLine;
                                    }

                                    if (newStdDevsMsg != "")
                                    {
                                        newStdDevsMsg += Environment.NewLine;
                                    }

                                    // All pixel values of the rectangle are gathered for the value
                                    // channel, and the matching pixels of the deviation channel,
                                    // before reducing them.
                                    List<Double> averagesList = new List<Double>();
                                    List<Double> stdDevsList = new List<Double>();

                                    // Both bounds are inclusive, so a single click (down equal to
                                    // up) still covers one pixel and a 3-by-2 drag covers 6
                                    // pixels.
                                    for (var row = mdpY; row <= mupY; row++)
                                    {
                                        for (var col = mdpX; col <= mupX; col++)
                                        {
                                            // Pixels are stored row by row, so column col of row
                                            // row sits at col + row * xRes; the deviation channel
                                            // uses its own xRes for the same mapping.
                                            averagesList.Add(channelData.data[col + row * channelData.xRes]);
                                            stdDevsList.Add(channelStddevData.data[col + row * channelStddevData.xRes]);
                                        }
                                    }

                                    // The average label shows the mean of all selected values with
                                    // no decimals, followed by the channel's unit text.
                                    newAveragesMsg += averagesList.Average().ToString("F0") + BltTofApiExt.unitToString(channelData.unit);
                                    // The deviation label shows the largest deviation in the
                                    // rectangle, with one decimal, so a single noisy pixel
                                    // determines the reported value.
                                    newStdDevsMsg += stdDevsList.Max().ToString("F1") + BltTofApiExt.unitToString(channelStddevData.unit);
                                }
                                else
                                {
                                    // A channel pair that fails the range check still gets its
                                    // line, holding a single space, so the lines of both labels
                                    // stay aligned with the channel order.
                                    if (newAveragesMsg != "")
                                    {
                                        newAveragesMsg += Environment.NewLine;
                                    }
                                    newAveragesMsg += " ";

                                    if (newStdDevsMsg != "")
                                    {
                                        newStdDevsMsg += Environment.NewLine;
                                    }
                                    newStdDevsMsg += " ";
                                }
                            }

                            // Labels belong to the UI thread, so the finished strings are handed
                            // over through Invoke; the call waits until the UI thread has run the
                            // delegate.
                            Invoke((MethodInvoker)delegate()
                            {
                                lbStatsAverage.Text = newAveragesMsg;
                                lbStatsStdDev.Text = newStdDevsMsg;
                            });
                        }
                    }
                }

            }
            catch (ThreadAbortException)
            {
                // thread dies
                return;
            }
        }

        #endregion

        #region Mouse actions: pixel/range hovering/clicking/panning
        /// <summary>
        /// Leaving a picture box clears the hover position back to -1 and resets its label to the
        /// placeholder.
        /// </summary>
        private void pb_MouseLeave(object sender, EventArgs e)
        {
            mousePosX_ = -1;
            mousePosY_ = -1;
            lbMouseHoverPos.Text = "(#, #):";
        }

        /// <summary>
        /// Maps the cursor to a pixel of the channel shown in the hovered picture box, updates the
        /// hover label when that pixel changes, and while dragging moves the selection corners and
        /// refreshes the click/selection label.
        /// </summary>
        private void pb_MouseMove(object sender, MouseEventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            // Without an image there is nothing to map to, and the method returns before reaching
            // the semaphore release at its end.
            if (pb.Image == null)
            {
                return;
            }

            // Channel 0 is used unless the sender is one of the two known picture boxes, whose own
            // channel choice then applies.
            int channel = 0;
            if (pb == pbImagePic0)
            {
                channel = pic0Channel_;
            }
            if (pb == pbImagePic1)
            {
                channel = pic1Channel_;
            }

            // The newest frame from history supplies the resolution used to turn control
            // coordinates into pixel coordinates.
            var bltFramesExt = bltTofApiExt_.getFrameFromHistory(0);
            if (bltFramesExt != null)
            {
                if (bltFramesExt.channelExts.Count > channel && channel >= 0)
                {
                    int xRes = bltFramesExt.channelExts[channel].xRes;
                    // Both axes scale by xRes / pb.Width with integer division. Example: a
                    // 320-wide box showing a 160-wide channel maps e.X 101 to pixel 50 and e.Y 41
                    // to pixel 20.
                    int newMousePosX = e.X * xRes / pb.Width;
                    int newMousePosY = e.Y * xRes / pb.Width;
                    // Only coordinates inside 0..xRes-1 on both axes count; outside them the
                    // previous hover position stays in place.
                    if (newMousePosX >= 0 && newMousePosX < xRes && newMousePosY >= 0 && newMousePosY < xRes)
                    {
                        // The label is rewritten only when the pixel actually changes, so moving
                        // within one pixel leaves it alone.
                        if (newMousePosX != mousePosX_ || newMousePosY != mousePosY_)
                        {
                            mousePosX_ = newMousePosX;
                            mousePosY_ = newMousePosY;
                            lbMouseHoverPos.Text = "(" + mousePosX_ + ", " + mousePosY_ + "):";
                        }
                    }
                }
            }

            // Dragging updates corners only when a frame and the chosen channel are available.
            if (mouseDragging_ && bltFramesExt != null && bltFramesExt.channelExts.Count > channel && channel >= 0)
            {
                int xRes = bltFramesExt.channelExts[channel].xRes;
                int yRes = bltFramesExt.channelExts[channel].yRes;
                int dragPosX = e.X * xRes / pb.Width;
                int dragPosY = e.Y * xRes / pb.Width;
                // Here the vertical bound is yRes; a drag point outside the image leaves the
                // corners as they were but still refreshes the label below.
                if (dragPosX >= 0 && dragPosX < xRes && dragPosY >= 0 && dragPosY < yRes)
                {
                    // The down corner only moves left or up, when the drag passes it on that axis,
                    // while the up corner always follows the cursor. Example: down (5, 5) dragged
                    // to (3, 8) gives down (3, 5) and up (3, 8).
                    if (dragPosX < mouseDownPosX_)
                    {
                        mouseDownPosX_ = dragPosX;
                    }
                    mouseUpPosX_ = dragPosX;

                    if (dragPosY < mouseDownPosY_)
                    {
                        mouseDownPosY_ = dragPosY;
                    }
                    mouseUpPosY_ = dragPosY;
                }

                // update click/selection label
                if (mouseDownPosX_ < 0 || mouseUpPosX_ < 0 || mouseDownPosY_ < 0 || mouseUpPosY_ < 0)
                {
                    // Any negative corner means no valid selection, so placeholders are shown.
                    lbClickSelectionPos.Text = "Click/Selection:";
                    lbMouseClickPos.Text = "(#, #):";
                    // The coordinate label is moved to start where the prefix label ends, since
                    // the prefix text changes width between the three cases.
                    lbMouseClickPos.Left = lbClickSelectionPos.Right;
                }
                else if (mouseDownPosX_ == mouseUpPosX_ && mouseDownPosY_ == mouseUpPosY_)
                {
                    // Equal corners mean a single pixel, which is reported as a click rather than
                    // a selection.
                    lbClickSelectionPos.Text = "Click:";
                    lbMouseClickPos.Text = "(" + mouseDownPosX_ + ", " + mouseDownPosY_ + "):";
                    lbMouseClickPos.Left = lbClickSelectionPos.Right;
                }
                else
                {
                    lbClickSelectionPos.Text = "Selection:";
                    // Distinct corners are reported as a rectangle from the down corner to the up
                    // corner.
                    lbMouseClickPos.Text = "(" + mouseDownPosX_ + ", " + mouseDownPosY_ + ")-(" + mouseUpPosX_ + ", " + mouseUpPosY_ + "):";
                    lbMouseClickPos.Left = lbClickSelectionPos.Right;
                }
            }

            // Every mouse move that reaches here signals the image update, so hover and selection
            // changes show up without waiting for new data.
            framesImageDataSemaphore_.Release();
        }

        /// <summary>
        /// Ends dragging, which stops the move handler from changing the corners; the corners
        /// themselves keep the last values.
        /// </summary>
        private void pbImagePic0_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDragging_ = false;
        }

        /// <summary>
        /// Starts a click or drag with the left button and clears the selection with any other
        /// button; the statistics labels are emptied in both cases until the statistics loop
        /// refills them.
        /// </summary>
        private void pbImagePic0_MouseDown(object sender, MouseEventArgs e)
        {
            int channel = 0;
            if (sender == pbImagePic0)
            {
                channel = pic0Channel_;
            }
            if (sender == pbImagePic1)
            {
                channel = pic1Channel_;
            }

            lbStatsAverage.Text = "";
            lbStatsStdDev.Text = "";

            // Setting all corners to -1 makes the statistics loop skip its work until a new left
            // click.
            if (e.Button != MouseButtons.Left)
            {
                mouseDownPosX_ = mouseUpPosX_ = -1;
                mouseDownPosY_ = mouseUpPosY_ = -1;
            }
            else
            {
                // Dragging is turned on before the image check, so a left press on an empty
                // picture box still enables dragging for later moves.
                mouseDragging_ = true;

                PictureBox pb = (PictureBox)sender;
                if (pb.Image == null)
                {
                    return;
                }

                var bltFramesExt = bltTofApiExt_.getFrameFromHistory(0);
                int xRes = 0;
                if (bltFramesExt != null && bltFramesExt.channelExts.Count > channel && channel >= 0)
                {
                    // With no frame in history, or no such channel in it, xRes stays 0, the range
                    // check below fails, and the previous corners are kept.
                    xRes = bltFramesExt.channelExts[channel].xRes;
                }
                // The same xRes / pb.Width scaling as on mouse move is used for both axes, so a
                // click lands on the pixel the hover label showed.
                int newMousePosX = e.X * xRes / pb.Width;
                int newMousePosY = e.Y * xRes / pb.Width;
                if (newMousePosX >= 0 && newMousePosX < xRes && newMousePosY >= 0 && newMousePosY < xRes)
                {
                    // A click starts with both corners on the same pixel; dragging then spreads
                    // them apart.
                    mouseDownPosX_ = mouseUpPosX_ = newMousePosX;
                    mouseDownPosY_ = mouseUpPosY_ = newMousePosY;
                }
            }

            // Only the down corner is checked, since a press always sets both corners together to
            // the same value.
            if (mouseDownPosX_ < 0 || mouseDownPosY_ < 0)
            {
                lbClickSelectionPos.Text = "Click/Selection:";
                lbMouseClickPos.Text = "(#, #)";
                lbMouseClickPos.Left = lbClickSelectionPos.Right;
            }
            else
            {
                lbClickSelectionPos.Text = "Click:";
                lbMouseClickPos.Text = "(" + mouseDownPosX_ + ", " + mouseDownPosY_ + ")";
                lbMouseClickPos.Left = lbClickSelectionPos.Right;
            }
        }
        #endregion

        #region Value Changed
        /// <summary>
        /// Accepts a statistics window of 1 to 100 frames. The box turns orange on every edit and
        /// goes back to white only when the text parses to a value in that range, which is then
        /// applied and saved.
        /// </summary>
        private void txtStatsFrameCount_TextChanged(object sender, EventArgs e)
        {
            txtStatsFrameCount.BackColor = Color.Orange;
            try
            {
                // Non-numeric or empty text makes Convert.ToInt32 throw; the empty catch leaves
                // the box orange and statisticsWindowSize_ unchanged.
                int fc = Convert.ToInt32(txtStatsFrameCount.Text);
                if (fc > 0 && fc <= 100)
                {
                    statisticsWindowSize_ = fc;
                    Settings.Default.statsWindowWidth = txtStatsFrameCount.Text;
                    Settings.Default.Save();
                    txtStatsFrameCount.BackColor = Color.White;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Saves the window position and size when the user finishes resizing or moving, so they
        /// can be restored from Settings.
        /// </summary>
        private void EvdeLixForm_ResizeEnd(object sender, EventArgs e)
        {
            Settings.Default.mainPos = this.Location;
            Settings.Default.mainSize = this.Size;
            Settings.Default.Save();
        }

        /// <summary>
        /// The chosen channel index is taken as it is and saved; the mouse handlers check it
        /// against the frame's channel count before use.
        /// </summary>
        private void numPic0Channel_ValueChanged(object sender, EventArgs e)
        {
            pic0Channel_ = (int)numPic0Channel.Value;
            Settings.Default.pic0Channel = pic0Channel_;
            Settings.Default.Save();
        }
        private void numPic1Channel_ValueChanged(object sender, EventArgs e)
        {
            pic1Channel_ = (int)numPic1Channel.Value;
            Settings.Default.pic1Channel = pic1Channel_;
            Settings.Default.Save();
        }
        #endregion

        #region TextChanged Event Handlers

        /// <summary>
        /// Parses the typed register address for custom register slot 0. On success the tooltip of
        /// the matching value box shows the register description and the text is saved; on failure
        /// the combo turns orange and nothing is saved.
        /// </summary>
        private void comboCustomReg0_TextChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // The raw text is stored for the slot even when it does not parse as an address.
            comboCustomRegsTexts_[0] = comboBox.Text;
            int registerAddress = bltTofApiExt_.stringToRegisterAddress(comboBox.Text);
            // -1 from stringToRegisterAddress marks text that is not a known or valid register
            // address.
            if (registerAddress == -1)
            {
                comboBox.BackColor = Color.Orange;
            }
            else
            {
                // set field color and tooltip
                tipCustomRegs_[0].RemoveAll();
                tipCustomRegs_[0].ShowAlways = true;
                tipCustomRegs_[0].InitialDelay = 50;
                // An auto-pop delay of 6,000,000 ms (100 minutes) keeps the tooltip up for as long
                // as the user hovers.
                tipCustomRegs_[0].AutoPopDelay = 6000000;
                BltTofRegister reg = bltTofApiExt_.registerAddressToBltTofRegister(registerAddress);
                if (reg != null)
                {
                    // The tooltip goes on the value box tbCustomRegs_[0], not on the combo itself;
                    // with no register object found, no tooltip is set.
                    tipCustomRegs_[0].SetToolTip(tbCustomRegs_[0], reg.getDescription());
                }

                comboBox.BackColor = Color.White;
                Settings.Default.customRegAddr0 = comboBox.Text;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Same steps as slot 0, using index 1 for the text, tooltip and value box, and the
        /// customRegAddr1 setting.
        /// </summary>
        private void comboCustomReg1_TextChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            comboCustomRegsTexts_[1] = comboBox.Text;
            int registerAddress = bltTofApiExt_.stringToRegisterAddress(comboBox.Text);
            if (registerAddress == -1)
            {
                comboBox.BackColor = Color.Orange;
            }
            else
            {
                // set field color and tooltip
                tipCustomRegs_[1].RemoveAll();
                tipCustomRegs_[1].ShowAlways = true;
                tipCustomRegs_[1].InitialDelay = 50;
                tipCustomRegs_[1].AutoPopDelay = 6000000;
                BltTofRegister reg = bltTofApiExt_.registerAddressToBltTofRegister(registerAddress);
                if (reg != null)
                {
                    tipCustomRegs_[1].SetToolTip(tbCustomRegs_[1], reg.getDescription());
                }

                comboBox.BackColor = Color.White;
                Settings.Default.customRegAddr1 = comboBox.Text;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Same steps as slot 0, using index 2 and the customRegAddr2 setting.
        /// </summary>
        private void comboCustomReg2_TextChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            comboCustomRegsTexts_[2] = comboBox.Text;
            int registerAddress = bltTofApiExt_.stringToRegisterAddress(comboBox.Text);
            if (registerAddress == -1)
            {
                comboBox.BackColor = Color.Orange;
            }
            else
            {
                // set field color and tooltip
                tipCustomRegs_[2].RemoveAll();
                tipCustomRegs_[2].ShowAlways = true;
                tipCustomRegs_[2].InitialDelay = 50;
                tipCustomRegs_[2].AutoPopDelay = 6000000;
                BltTofRegister reg = bltTofApiExt_.registerAddressToBltTofRegister(registerAddress);
                if (reg != null)
                {
                    tipCustomRegs_[2].SetToolTip(tbCustomRegs_[2], reg.getDescription());
                }

                comboBox.BackColor = Color.White;
                Settings.Default.customRegAddr2 = comboBox.Text;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Same steps as slot 0, using index 3 and the customRegAddr3 setting.
        /// </summary>
        private void comboCustomReg3_TextChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            comboCustomRegsTexts_[3] = comboBox.Text;
            int registerAddress = bltTofApiExt_.stringToRegisterAddress(comboBox.Text);
            if (registerAddress == -1)
            {
                comboBox.BackColor = Color.Orange;
            }
            else
            {
                // set field color and tooltip
                tipCustomRegs_[3].RemoveAll();
                tipCustomRegs_[3].ShowAlways = true;
                tipCustomRegs_[3].InitialDelay = 50;
                tipCustomRegs_[3].AutoPopDelay = 6000000;
                BltTofRegister reg = bltTofApiExt_.registerAddressToBltTofRegister(registerAddress);
                if (reg != null)
                {
                    tipCustomRegs_[3].SetToolTip(tbCustomRegs_[3], reg.getDescription());
                }

                comboBox.BackColor = Color.White;
                Settings.Default.customRegAddr3 = comboBox.Text;
                Settings.Default.Save();
            }
        }
        #endregion

        #region Click Event Handlers
        /// <summary>
        /// Shows a fixed help text for the data analysis area: hovering, clicking, dragging,
        /// right-click to deselect, and what each column means.
        /// </summary>
        private void bttnHelpAnalysis_Click(object sender, EventArgs e)
        {
            String helpMsg = "";

            helpMsg += "This Box shows information gathered from the data stream" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "The images at the top of the window can be hovered, clicked or a selection rectangle can be dragged. These interactions affect the data analysis below. ";
            helpMsg += "In order to deselect, right-click on an image." + Environment.NewLine;
            helpMsg += "The text field at the right specifies the amount of frames taken into the analysis (below referenced by '<n>')." + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "For each channel there is a line with sensor data." + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "First column: shows the name of the channel" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Second column: shows the current frame's value of the pixel hovered by the mouse" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Third column: shows the current frame's value of the pixel clicked (or the average of the selection made)" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Fourth column: shows the average over <n> frames of the pixel previously clicked or the average over <n> frames of the pixels in the selection made" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Fifth column: shows the standard deviation over <n> frames of the pixel previously clicked or the standard deviation over <n> frames of the most noisy pixel in the selection" + Environment.NewLine;

            // The Question icon is used for every help dialog.
            MessageBox.Show(helpMsg, "Data analysis", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Shows a fixed help text on the display settings: channel choice, mirroring and the color
        /// map limits.
        /// </summary>
        private void bttnHelpDisplay_Click(object sender, EventArgs e)
        {
            String helpMsg = "";

            helpMsg += "This Box allows the configuration of what is beeing displayed" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "You can choose the channel to be displayed. The channel's name is displayed in the first row." + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Mirror: You can choose to flip the image along its vertical axis." + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Regarding the color map: A range of decimal values are mapped to a scale of color shades. Color maps can be monochrome (black/white) or colored (red/green/blue)" + Environment.NewLine;
            helpMsg += "Color map min: The lowest color in the color map represents this value" + Environment.NewLine;
            helpMsg += "Color map max: The highest color in the color map represents this value" + Environment.NewLine;
            helpMsg += "The color map can adopt automatically (and smoothly) when corresponding checkbox is checked" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Whether the data is converted to a colored image or a monochrome image is preconfigured depending on the channel." + Environment.NewLine;

            MessageBox.Show(helpMsg, "Display", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Shows a fixed help text explaining the frame rate, frame counter, temperature and parse
        /// error fields.
        /// </summary>
        private void bttnHelpDataInterface_Click(object sender, EventArgs e)
        {
            String helpMsg = "";

            helpMsg += "This Box shows information gathered from the data stream header" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Fps produced: the calculated sensor framerate based on timestamps" + Environment.NewLine;
            helpMsg += "Fps received: actually and correctly received complete image containers" + Environment.NewLine;
            helpMsg += "Fps displayed: frames displayed in this Window" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Frame #: Frame counter lastly received" + Environment.NewLine;
            helpMsg += "Frames not drawn: Frames skipped due to overload" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "Temp led: measured temperature at Led-Board" + Environment.NewLine;
            helpMsg += "Temp main: measured temperature at Main-Board" + Environment.NewLine;
            helpMsg += "Parse error header/data: amount of headers/frames that could not be parsed" + Environment.NewLine;

            MessageBox.Show(helpMsg, "Data interface information", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Shows a fixed help text on integration time, with a table pairing measuring ranges with
        /// integration times in microseconds.
        /// </summary>
        private void bttnHelpTint_Click(object sender, EventArgs e)
        {
            string helpMsg = "";

            helpMsg += "Here you can change the basic behaviour of exposure time vs. frame rate" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "In order to read the current integration time, click 'Get'." + Environment.NewLine;
            helpMsg += "In order to change it, type the desired integration time and click 'Set'." + Environment.NewLine;
            helpMsg += "For the standard Led-Board following values are reasonable, given a desired measuring range:" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += " 500 mm: 800 µs" + Environment.NewLine;
            helpMsg += "1000 mm: 1000 µs" + Environment.NewLine;
            helpMsg += "1500 mm: 1500 µs" + Environment.NewLine;
            helpMsg += "2000 mm: 1700 µs" + Environment.NewLine;
            helpMsg += "2500 mm: 2000 µs" + Environment.NewLine;
            helpMsg += "3000 mm: 2500 µs";

            MessageBox.Show(helpMsg, "Integration time and frame rate", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Shows a fixed help text on reading and writing registers, including the decimal and
        /// 0x-prefixed hexadecimal input formats.
        /// </summary>
        private void bttnHelpCustomRegs_Click(object sender, EventArgs e)
        {
            String helpMsg = "";

            helpMsg += "Here you can read and modify any given register on the sensor" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "For a list of registers and their functions, please refer to the user manual." + Environment.NewLine;
            helpMsg += "The register address to read/write can be selected by using the drop down list. Alternatively it is possible ";
            helpMsg += "to enter the address in decimal format or in hexadecimal format (use 0x prefix)." + Environment.NewLine;
            helpMsg += "When 'Get' is clicked and 'hex' is checked, register values are printed in hexadecimal format. ";
            helpMsg += "Otherwise register values are printed in decimal format" + Environment.NewLine;
            helpMsg += Environment.NewLine;
            helpMsg += "If a register contains more than one value (i.e. it is splitted, e.g. in flags), they are separated by spaces." + Environment.NewLine;
            helpMsg += "Please refer to the user manual for detailed information about registers that contain flags and/or several values." + Environment.NewLine;
            helpMsg += "When 'Set' is clicked, the entered value is parsed and sent to the device. Please use '0x' prefix for hexadecimal input, regardless if 'Hex' is checked or not.";

            MessageBox.Show(helpMsg, "Custom register reading/writing", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }

        
        /// <summary>
        /// Sends a reset command through the frame API and reports any status other than STATUS_OK
        /// in an error box; success shows nothing.
        /// </summary>
        private void itemReset_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.sendReset();

            if (status != Status.STATUS_OK)
            {
                MessageBox.Show(status.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the current register map to NVM and reports the result either way, including the
        /// status in the error text.
        /// </summary>
        private void itemSaveRegMap_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.writeRegMapToNvm();
            if (status == Status.STATUS_OK)
                MessageBox.Show("Saved register map to NVM successfully", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Error saving register map to NVM: " + status, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }



        /// <summary>
        /// Restores the default register map and reports the result either way; the error text
        /// leaves out the status value.
        /// </summary>
        private void itemRestoreDefaultRegMap_Click(object sender, EventArgs e)
        {
            Status status = bltTofApiExt_.restoreDefaultRegMap();
            if (status == Status.STATUS_OK)
                MessageBox.Show("Restored default register map successfully", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Error restoring default register map", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The chained assignment sets both the field and the setting from the checkbox in one step
        /// before saving.
        /// </summary>
        private void cbPic0Mirror_CheckedChanged(object sender, EventArgs e)
        {
            pic0Mirror_ = Settings.Default.pic0Mirror = cbPic0Mirror.Checked;
            Settings.Default.Save();
        }
        private void cbPic1Mirror_CheckedChanged(object sender, EventArgs e)
        {
            pic1Mirror_ = Settings.Default.pic1Mirror = cbPic1Mirror.Checked;
            Settings.Default.Save();
        }
        /// <summary>
        /// Builds the About text from the running assembly's version: ToString(3) gives the first
        /// three parts and ToString() the full four-part build number.
        /// </summary>
        private void showAbout_Click(object sender, EventArgs e)
        {
            string msg = "";

            msg += "Velbeza ToF Visualizer V" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + Environment.NewLine;
            msg += "Build: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + Environment.NewLine;
            msg += Environment.NewLine;
            msg += "© Copyright Velbeza 2014" + Environment.NewLine;
            msg += Environment.NewLine;
            msg += "No warranty" + Environment.NewLine;
            msg += "This program is distributed as it is, without warranty of any kind, either expressed or implied, including, " +
                    "but not limited to, the implied warranties of merchantability and fitness for a particular purpose." + Environment.NewLine;
            msg += Environment.NewLine;
            msg += "www.velbeza.com";
            // The last argument is passed as the help file path, so the dialog gets a Help button
            // that opens it.
            MessageBox.Show(msg, "About this software", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, 0, "http://velbeza.com");
        }

        #endregion

        #region Color Map
        /// <summary>
        /// Turning auto mode on detaches the min/max text handler so later text changes no longer
        /// overwrite the color map limits; turning it off attaches the handler again. Since
        /// CheckedChanged fires only on a change, on and off calls alternate.
        /// </summary>
        private void cbPic0ColorMapAuto_CheckedChanged(object sender, EventArgs e)
        {
            pic0ColorMapAuto_ = cbPic0ColorMapAuto.Checked;

            Settings.Default.pic0ColorMapAuto = cbPic0ColorMapAuto.Checked;
            Settings.Default.Save();

            if (pic0ColorMapAuto_)
            {
                tbPic0ColorMapMin.TextChanged -= tbPic0ColorMap_TextChanged;
                tbPic0ColorMapMax.TextChanged -= tbPic0ColorMap_TextChanged;
            }
            else
            {
                tbPic0ColorMapMin.TextChanged += tbPic0ColorMap_TextChanged;
                tbPic0ColorMapMax.TextChanged += tbPic0ColorMap_TextChanged;
            }
            // The image is redrawn right away so the new mode takes effect without waiting for the
            // next frame.
            framesImageDataSemaphore_.Release();
        }
        /// <summary>
        /// Stores and saves the smoothing choice; its effect shows only through the redraw it
        /// triggers.
        /// </summary>
        private void cbPic0ColorMapSmooth_CheckedChanged(object sender, EventArgs e)
        {
            pic0ColorMapSmooth_ = cbPic0ColorMapSmooth.Checked;

            Settings.Default.pic0ColorMapSmooth = cbPic0ColorMapSmooth.Checked;
            Settings.Default.Save();

            // trigger the update
            framesImageDataSemaphore_.Release();
        }
        /// <summary>
        /// Re-reads both color map limits whenever either box changes, saving the raw texts even
        /// when they do not parse, and falls back to 0 and 3000 for bad input.
        /// </summary>
        private void tbPic0ColorMap_TextChanged(object sender, EventArgs e)
        {
            Settings.Default.pic0ColorMapMin = tbPic0ColorMapMin.Text;
            Settings.Default.Save();

            try
            {
                pic0ColorMapMin_ = Convert.ToDouble(tbPic0ColorMapMin.Text);
                tbPic0ColorMapMin.BackColor = Color.White;
            }
            catch
            {
                pic0ColorMapMin_ = 0;
                tbPic0ColorMapMin.BackColor = Color.Orange;
            }

            // A minimum at or above Int32.MaxValue is replaced with 0, but the box stays white.
            if (pic0ColorMapMin_ >= Int32.MaxValue)
            {
                pic0ColorMapMin_ = 0;
                tbPic0ColorMapMin.BackColor = Color.White;
            }


            Settings.Default.pic0ColorMapMax = tbPic0ColorMapMax.Text;
            Settings.Default.Save();

            try
            {
                // An unparsable maximum falls back to 3000 and marks the box orange.
                pic0ColorMapMax_ = Convert.ToDouble(tbPic0ColorMapMax.Text);
                tbPic0ColorMapMax.BackColor = Color.White;
            }
            catch
            {
                pic0ColorMapMax_ = 3000;
                tbPic0ColorMapMax.BackColor = Color.Orange;
            }

            // A maximum at or below Int32.MinValue is replaced with 3000, again keeping the box
            // white.
            if (pic0ColorMapMax_ <= Int32.MinValue)
            {
                pic0ColorMapMax_ = 3000;
                tbPic0ColorMapMax.BackColor = Color.White;
            }


            // A range that is empty or reversed is replaced with 0..3000 and both boxes turn
            // orange. Example: min 500 and max 200 become 0 and 3000.
            if (pic0ColorMapMin_ >= pic0ColorMapMax_)
            {
                pic0ColorMapMin_ = 0;
                pic0ColorMapMax_ = 3000;
                tbPic0ColorMapMin.BackColor = Color.Orange;
                tbPic0ColorMapMax.BackColor = Color.Orange;
            }

            // The redraw runs with whatever limits were settled on, including the fallbacks.
            framesImageDataSemaphore_.Release();
        }
        #endregion
        #region Color Map 2
        /// <summary>
        /// Same attach and detach logic as for picture 0, applied to the picture 1 text boxes and
        /// handler.
        /// </summary>
        private void cbPic1ColorMapAuto_CheckedChanged(object sender, EventArgs e)
        {
            pic1ColorMapAuto_ = cbPic1ColorMapAuto.Checked;

            Settings.Default.pic1ColorMapAuto = cbPic1ColorMapAuto.Checked;
            Settings.Default.Save();

            if (pic1ColorMapAuto_)
            {
                tbPic1ColorMapMin.TextChanged -= tbPic1ColorMap_TextChanged;
                tbPic1ColorMapMax.TextChanged -= tbPic1ColorMap_TextChanged;
            }
            else
            {
                tbPic1ColorMapMin.TextChanged += tbPic1ColorMap_TextChanged;
                tbPic1ColorMapMax.TextChanged += tbPic1ColorMap_TextChanged;
            }
            framesImageDataSemaphore_.Release();
        }
        /// <summary>
        /// Stores and saves the smoothing choice for picture 1 and triggers a redraw.
        /// </summary>
        private void cbPic1ColorMapSmooth_CheckedChanged(object sender, EventArgs e)
        {
            pic1ColorMapSmooth_ = cbPic1ColorMapSmooth.Checked;

            Settings.Default.pic1ColorMapSmooth = cbPic1ColorMapSmooth.Checked;
            Settings.Default.Save();

            // trigger the update
            framesImageDataSemaphore_.Release();
        }
        /// <summary>
        /// Same parsing, fallbacks and range check as for picture 0, except each text is trimmed
        /// first.
        /// </summary>
        private void tbPic1ColorMap_TextChanged(object sender, EventArgs e)
        {
            // Assigning the trimmed text raises TextChanged again only when trimming removed
            // something; that nested call finds nothing left to trim and does not recurse further.
            tbPic1ColorMapMin.Text = tbPic1ColorMapMin.Text.Trim();
            Settings.Default.pic1ColorMapMin = tbPic1ColorMapMin.Text;
            Settings.Default.Save();

            try
            {
                pic1ColorMapMin_ = Convert.ToDouble(tbPic1ColorMapMin.Text);
                tbPic1ColorMapMin.BackColor = Color.White;
            }
            catch
            {
                pic1ColorMapMin_ = 0;
                tbPic1ColorMapMin.BackColor = Color.Orange;
            }

            if (pic1ColorMapMin_ >= Int32.MaxValue)
            {
                pic1ColorMapMin_ = 0;
                tbPic1ColorMapMin.BackColor = Color.White;
            }


            // The maximum is trimmed and saved the same way before being parsed.
            tbPic1ColorMapMax.Text = tbPic1ColorMapMax.Text.Trim();
            Settings.Default.pic1ColorMapMax = tbPic1ColorMapMax.Text;
            Settings.Default.Save();

            try
            {
                pic1ColorMapMax_ = Convert.ToDouble(tbPic1ColorMapMax.Text);
                tbPic1ColorMapMax.BackColor = Color.White;
            }
            catch
            {
                pic1ColorMapMax_ = 3000;
                tbPic1ColorMapMax.BackColor = Color.Orange;
            }

            if (pic1ColorMapMax_ <= Int32.MinValue)
            {
                pic1ColorMapMax_ = 3000;
                tbPic1ColorMapMax.BackColor = Color.White;
            }


            // Both limits fall back to 0..3000 together whenever the minimum is not below the
            // maximum, and both boxes turn orange.
            if (pic1ColorMapMin_ >= pic1ColorMapMax_)
            {
                pic1ColorMapMin_ = 0;
                pic1ColorMapMax_ = 3000;
                tbPic1ColorMapMin.BackColor = Color.Orange;
                tbPic1ColorMapMax.BackColor = Color.Orange;
            }

            framesImageDataSemaphore_.Release();
        }
        #endregion
    }
}
