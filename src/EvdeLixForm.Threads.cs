/*
 * Worker threads and form handlers that turn queued device frames into pictures, labels and
 * register values. The image thread and the register thread each drain their own queue, guarded by
 * a lock and woken through a semaphore, and push every UI change through Invoke. A third thread
 * refreshes the rate labels once a second and polls the registers whose rows are ticked. Button
 * handlers set or read integration time, frame rate and custom registers and recolour the logo by
 * the returned status, which a timer then fades. Resize recomputes the picture limits and wakes
 * the image thread; closing unsubscribes the API events before aborting the threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.IO;
using Blt_Tof_Api_Ext;

namespace EvdeLix
{
    public partial class EvdeLixForm : System.Windows.Forms.Form, WindowInterface
    {
        // FRAME DATA THREAD
        // Frame data thread function
        private void framesImageDataRunFunction()
        {
            // Each pass waits for one semaphore count, takes at most one frame from the queue and
            // redraws both pictures from it. frame is declared outside the loop and never cleared,
            // so a release with an empty queue, as Resize does, redraws the last frame with the
            // current sizes and mouse positions. ThreadAbortException ends the thread quietly at
            // shutdown; any other exception shows a message box and leaves the loop for good.
            try
            {
                // Tick values are DateTime ticks of 100 ns; their differences feed drawIntervals_,
                // which getDrawRate averages.
                long oldTicks, newTicks;
                BltTofApiFrameExt frame = null;

                oldTicks = System.DateTime.Now.Ticks;

                // pic0 and pic1 hold the bitmaps built in this pass; once handed to the picture
                // boxes they belong there and are disposed when the next pass replaces them.
                Image pic0 = null, pic1 = null;
                while (true)
                {
                    // The short sleep makes each pass cost at least a millisecond, even when
                    // several releases have piled up on the semaphore.
                    System.Threading.Thread.Sleep(1);

                    framesImageDataSemaphore_.WaitOne();

                    // Get first frame in queue:
                    lock (framesImageDataQueue_)
                    {
                        // With an empty queue frame keeps its value from the previous pass.
                        if (framesImageDataQueue_.Count > 0)
                            frame = framesImageDataQueue_.Dequeue();
                    }

                    // frame is null only until the first frame has been dequeued.
                    if (frame != null)
                    {
                        // Check for hovering over image:
                        int x = mousePosX_, y = mousePosY_;
                        // The mouse fields were copied into locals so the whole pass uses one
                        // position; negative values mean no position and leave the text empty.
                        // Otherwise the text has one line per channel, the pixel value plus unit
                        // when the pixel lies inside that channel or a single space when not, so
                        // the lines stay in step with the channel list in chNames.
                        string hoverValue = "";
                        if (x >= 0 && y >= 0)
                        {
                            for (int i = 0; i < frame.channelExts.Count; ++i)
                            {
                                BltTofApiFrameExt.Channel channel = frame.channelExts[i];
                                {
                                    if (x < channel.xRes && y < channel.yRes)
                                    {
                                        if (hoverValue != "")
                                            hoverValue += Environment.NewLine;
                                        // Data is row-major: with xRes 160, pixel (3, 2) is index
                                        // 3 + 2 * 160 = 323. F0 rounds the value to a whole number
                                        // before the unit text is appended.
                                        hoverValue += channel.data[x + y * channel.xRes].ToString("F0") + BltTofApiExt.unitToString(channel.unit);
                                    }
                                    else   // current pixel out of channelExt range
                                    {
                                        if (hoverValue != "")
                                            hoverValue += Environment.NewLine;
                                        hoverValue += " ";
                                    }
                                }
                            }
                        }

                        // Check for selecting area in image:
                        int x0 = mouseDownPosX_, y0 = mouseDownPosY_, x1 = mouseUpPosX_, y1 = mouseUpPosY_;
                        // The selected area runs from the mouse-down pixel to the mouse-up pixel,
                        // both inclusive, and needs all four coordinates non-negative.
                        string clickValue = "";
                        if (x0 >= 0 && y0 >= 0 && x1 >= 0 && y1 >= 0)
                        {
                            for (int i = 0; i < frame.channelExts.Count; ++i)
                            {
                                BltTofApiFrameExt.Channel channel = frame.channelExts[i];
                                {
                                    // Only the lower-right corner is checked against the
                                    // resolution; together with x0 <= x1 and y0 <= y1 that keeps
                                    // every pixel of the area inside the channel. A channel with
                                    // no data, or an area dragged up or to the left, adds no line
                                    // at all, unlike the hover text.
                                    if (x1 < channel.xRes && y1 < channel.yRes)
                                    {
                                        if (channel.data.Count > 0 && x0 <= x1 && y0 <= y1)
                                        {
                                            if (clickValue != "")
                                                clickValue += Environment.NewLine;
                                            List<double> values = new List<double>();
                                            // Averages every pixel of the rectangle: x0 = 1, x1 =
                                            // 2, y0 = 0, y1 = 1 collects four values, at indices
                                            // 1, 2, xRes + 1 and xRes + 2.
                                            for (int j = y0; j <= y1; ++j)
                                            {
                                                for (int i2 = x0; i2 <= x1; ++i2)
                                                {
                                                    values.Add(channel.data[i2 + j * channel.xRes]);
                                                }
                                            }

                                            clickValue += values.Average().ToString("F0") + BltTofApiExt.unitToString(channel.unit);
                                        }
                                    }
                                    else   // current pixel out of channelExt range
                                    {
                                        if (clickValue != "")
                                            clickValue += Environment.NewLine;
                                        clickValue += " ";
                                    }
                                }
                            }
                        }

                        // Update hover and click value labels:
                        this.Invoke((MethodInvoker)delegate()
                        {
                            // Invoke blocks this worker until the UI thread has set both labels.
                            lbMouseHoverValue.Text = hoverValue;
                            lbMouseClickValue.Text = clickValue;
                        });

                        // chNames gets one "id:" line per channel in list order; each picture
                        // label shows the id of its selected channel index, or N.a. when no
                        // channel has that index.
                        string chNames = "";
                        string pic0ChName = "N.a.", pic1ChName = "N.a.";
                        // The selected indices are read once so the pictures, names, file names
                        // and layout of this pass all agree.
                        int pic0Channel = pic0Channel_;
                        int pic1Channel = pic1Channel_;
                        for (int j = 0; j < frame.channelExts.Count; ++j)
                        {
                            BltTofApiFrameExt.Channel channel = frame.channelExts[j];
                            {
                                if (chNames != "")
                                    chNames += Environment.NewLine;
                                chNames += channel.id.ToString() + ":";

                                if (pic0Channel == j)
                                    pic0ChName = channel.id.ToString();
                                if (pic1Channel == j)
                                    pic1ChName = channel.id.ToString();
                            }
                        }

                        // The interval is taken between successive passes, redraws started by
                        // Resize included, and only the last PAINT_INTERVAL_AVERAGE_WINDOW_LEN
                        // intervals are kept.
                        newTicks = System.DateTime.Now.Ticks;
                        lock (drawIntervals_)
                        {
                            drawIntervals_.Enqueue(newTicks - oldTicks);
                            if (drawIntervals_.Count > PAINT_INTERVAL_AVERAGE_WINDOW_LEN)
                                drawIntervals_.Dequeue();
                        }
                        oldTicks = newTicks;

                        // A picture is built only for a valid channel index with a non-empty
                        // resolution.
                        if (pic0Channel >= 0 && pic0Channel < frame.channelExts.Count
                            && frame.channelExts[pic0Channel].yRes > 0 && frame.channelExts[pic0Channel].xRes > 0)
                        {

                            // In auto mode the range comes from the frame's min and max, found
                            // with the channel's default cut-out values; in manual mode the fields
                            // keep whatever was set elsewhere.
                            if (pic0ColorMapAuto_)
                            {
                                float min, max;
                                frame.findMinMax(pic0Channel, out min, out max, bltTofApiExt_.getDefaultCutOutValues(frame.channelExts[pic0Channel].id));

                                if (pic0ColorMapSmooth_)
                                {
                                    // Smoothing moves the range part of the way towards the new
                                    // min and max, by a ratio that grows with the seconds t since
                                    // the last update: r = round(1 - 1 / (2t + 1), 2), so t = 0.1
                                    // gives 0.17, t = 1 gives 0.67, and a long pause jumps almost
                                    // all the way.
                                    var ts = new TimeSpan(System.DateTime.Now.Ticks - pic0ColorMapCalcTime_.Ticks);
                                    float r = (float)Math.Round(1 - 1 / ((ts.TotalSeconds) * 2 + 1), 2); // oscillation ratio.
                                    pic0ColorMapMin_ += (min - pic0ColorMapMin_) * r;
                                    pic0ColorMapMax_ += (max - pic0ColorMapMax_) * r;
                                    pic0ColorMapCalcTime_ = System.DateTime.Now;
                                }
                                else
                                {
                                    pic0ColorMapMin_ = min;
                                    pic0ColorMapMax_ = max;
                                }
                            }

                            // Integer zoom factor, the larger of the two fits: maxPbHeight_ 480
                            // over yRes 120 is 4, maxPbWidth_ 900 over xRes 160 is 5, so scale is
                            // 5.
                            int scale = Math.Max(maxPbHeight_ / frame.channelExts[pic0Channel].yRes, maxPbWidth_ / frame.channelExts[pic0Channel].xRes);
                            pic0 = frame.generateBmp(pic0Channel, BltTofApiFrameExt.ColorMode.GRAY8BIT,
                                                     pic0ColorMapMin_, pic0ColorMapMax_, 1, scale,
                                                     bltTofApiExt_.getDefaultColorMapping(frame.channelExts[pic0Channel].id)
                                                     );
                            if (pic0 != null)
                            {
                                // Mirroring flips the finished bitmap left to right.
                                if (pic0Mirror_)
                                    pic0.RotateFlip(RotateFlipType.RotateNoneFlipX);

                                // The selection frame is drawn only when the area fits this
                                // channel, checked by its lower-right corner.
                                if (x0 >= 0 && y0 >= 0 && x1 >= 0 && y1 >= 0
                                    && x1 < frame.channelExts[pic0Channel].xRes && y1 < frame.channelExts[pic0Channel].yRes)
                                {
                                    Graphics g0 = Graphics.FromImage(pic0);
                                    // The rectangle is scaled to bitmap pixels and starts one
                                    // pixel outside the area: scale 4, x0 = 2, x1 = 3 gives left 7
                                    // and width 9.
                                    g0.DrawRectangle(Pens.Red, scale * x0 - 1, scale * y0 - 1, scale * (1 + x1 - x0) + 1, scale * (1 + y1 - y0) + 1);
                                    g0.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // A null picture still replaces, and so disposes, the shown image
                            // below, leaving that box empty.
                            pic0 = null;
                        }

                        // Same steps as for pic0 with the pic1 settings; both pictures may show
                        // the same channel.
                        if (pic1Channel >= 0 && pic1Channel < frame.channelExts.Count
                            && frame.channelExts[pic1Channel].yRes > 0 && frame.channelExts[pic1Channel].xRes > 0)
                        {

                            if (pic1ColorMapAuto_)
                            {
                                float min, max;
                                frame.findMinMax(pic1Channel, out min, out max, bltTofApiExt_.getDefaultCutOutValues(frame.channelExts[pic1Channel].id));

                                if (pic1ColorMapSmooth_)
                                {
                                    var ts = new TimeSpan(System.DateTime.Now.Ticks - pic1ColorMapCalcTime_.Ticks);
                                    float r = (float)Math.Round(1 - 1 / ((ts.TotalSeconds) * 2 + 1), 2); // oscillation ratio.
                                    pic1ColorMapMin_ += (min - pic1ColorMapMin_) * r;
                                    pic1ColorMapMax_ += (max - pic1ColorMapMax_) * r;
                                    pic1ColorMapCalcTime_ = System.DateTime.Now;
                                }
                                else
                                {
                                    pic1ColorMapMin_ = min;
                                    pic1ColorMapMax_ = max;
                                }
                            }

                            int scale = Math.Max(maxPbHeight_ / frame.channelExts[pic1Channel].yRes, maxPbWidth_ / frame.channelExts[pic1Channel].xRes);
                            pic1 = frame.generateBmp(pic1Channel, BltTofApiFrameExt.ColorMode.GRAY8BIT,
                                                     pic1ColorMapMin_, pic1ColorMapMax_, 1, scale,
                                                     bltTofApiExt_.getDefaultColorMapping(frame.channelExts[pic1Channel].id));
                            if (pic1 != null)
                            {
                                if (pic1Mirror_)
                                    pic1.RotateFlip(RotateFlipType.RotateNoneFlipX);

                                if (x0 >= 0 && y0 >= 0 && x1 >= 0 && y1 >= 0
                                    && x1 < frame.channelExts[pic1Channel].xRes && y1 < frame.channelExts[pic1Channel].yRes)
                                {
                                    Graphics g1 = Graphics.FromImage(pic1);
                                    g1.DrawRectangle(Pens.Red, scale * x0 - 1, scale * y0 - 1, scale * (1 + x1 - x0) + 1, scale * (1 + y1 - y0) + 1);
                                    g1.Dispose();
                                }
                            }
                        }
                        else
                        {
                            pic1 = null;
                        }

                        // A positive savePng_ saves that many successive passes, one count per
                        // pass, even a pass with no picture. Files go to a PNGs folder relative to
                        // the current directory, which is created when missing.
                        if (savePng_ > 0)
                        {
                            --savePng_;
                            try
                            {
                                if (pic0 != null)
                                {
                                    String fName = "PNGs";
                                    System.IO.Directory.CreateDirectory(fName);
                                    // File names join local time to the millisecond with the
                                    // channel id, so the two files of one pass differ only by id.
                                    fName = Path.Combine(fName, System.DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss.fff") + "_" + frame.channelExts[pic0Channel].id.ToString() + ".png");
                                    pic0.Save(fName, ImageFormat.Png);
                                }
                                // When both pictures show the same channel only one file is
                                // written.
                                if (pic1 != null && pic0Channel != pic1Channel)
                                {
                                    String fName = "PNGs";
                                    System.IO.Directory.CreateDirectory(fName);
                                    fName = Path.Combine(fName, System.DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss.fff") + "_" + frame.channelExts[pic1Channel].id.ToString() + ".png");
                                    pic1.Save(fName, ImageFormat.Png);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // A failed save is reported and the thread goes on; the counter
                                // has already been lowered, so that pass is not retried.
                                MessageBox.Show(ex.Message, "Error saving image file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        // Same as the PNG branch, into a JPEGs folder with the JPEG encoder.
                        if (saveJpeg_ > 0)
                        {
                            --saveJpeg_;
                            try
                            {
                                if (pic0 != null)
                                {
                                    String fName = "JPEGs";
                                    System.IO.Directory.CreateDirectory(fName);
                                    fName = Path.Combine(fName, System.DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss.fff") + "_" + frame.channelExts[pic0Channel].id.ToString() + ".jpeg");
                                    pic0.Save(fName, ImageFormat.Jpeg);
                                }
                                if (pic1 != null && pic0Channel != pic1Channel)
                                {
                                    String fName = "JPEGs";
                                    System.IO.Directory.CreateDirectory(fName);
                                    fName = Path.Combine(fName, System.DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss.fff") + "_" + frame.channelExts[pic1Channel].id.ToString() + ".jpeg");
                                    pic1.Save(fName, ImageFormat.Jpeg);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Error saving image file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }


                        // A picture that is not shown leaves its box at 70 by 10.
                        int width0 = 70, width1 = 70;
                        int height0 = 10, height1 = 10;
                        // With two pictures both get the full height and a width that keeps their
                        // channel's aspect ratio; if both plus the 5-pixel gap are too wide, all
                        // four sizes shrink by one factor. Example: maxPbHeight_ 400, maxPbWidth_
                        // 900, two 320x240 channels: widths 533 each, 1071 > 900, frac 0.840, so
                        // each box is 447 by 336.
                        if (pic0 != null && pic1 != null)
                        {
                            height0 = height1 = maxPbHeight_;
                            width0 = height0 * frame.channelExts[pic0Channel].xRes / frame.channelExts[pic0Channel].yRes;
                            width1 = height1 * frame.channelExts[pic1Channel].xRes / frame.channelExts[pic1Channel].yRes;

                            if (width0 + 5 + width1 > maxPbWidth_)
                            {
                                double frac = maxPbWidth_ / (double)(width0 + 5 + width1);
                                width0 = (int)(width0 * frac);
                                height0 = (int)(height0 * frac);
                                width1 = (int)(width1 * frac);
                                height1 = (int)(height1 * frac);
                            }
                        }
                        else
                        {
                            // A single picture is fitted the same way, without the gap.
                            if (pic0 != null)
                            {
                                height0 = maxPbHeight_;
                                width0 = height0 * frame.channelExts[pic0Channel].xRes / frame.channelExts[pic0Channel].yRes;

                                if (width0 > maxPbWidth_)
                                {
                                    double frac = maxPbWidth_ / (double)width0;
                                    width0 = (int)(width0 * frac);
                                    height0 = (int)(height0 * frac);
                                }
                            }
                            if (pic1 != null)
                            {
                                height1 = maxPbHeight_;
                                width1 = height1 * frame.channelExts[pic1Channel].xRes / frame.channelExts[pic1Channel].yRes;

                                if (width1 > maxPbWidth_)
                                {
                                    double frac = maxPbWidth_ / (double)width1;
                                    width1 = (int)(width1 * frac);
                                    height1 = (int)(height1 * frac);
                                }
                            }
                        }

                        this.Invoke((MethodInvoker)delegate()
                        {
                            // Data header of the drawn frame: temperatures in °C / °F.
                            lblFrameCounter.Text = frame.frameCounter.ToString();
                            // Example: 40.0 shows as "40.0 / 104.0".
                            lbTempMain.Text = frame.mainTemperature.ToString("F1") + " / " + (frame.mainTemperature * 9 / 5 + 32).ToString("F1");
                            lbTempLed.Text = frame.ledTemperature.ToString("F1") + " / " + (frame.ledTemperature * 9 / 5 + 32).ToString("F1");
                            // In auto mode the boxes show the range in use. Their TextChanged
                            // handlers are detached then, so this text is not parsed back.
                            if (pic0ColorMapAuto_)
                            {
                                tbPic0ColorMapMin.Text = pic0ColorMapMin_.ToString("F0");
                                tbPic0ColorMapMax.Text = pic0ColorMapMax_.ToString("F0");
                            }
                            if (pic1ColorMapAuto_)
                            {
                                tbPic1ColorMapMin.Text = pic1ColorMapMin_.ToString("F0");
                                tbPic1ColorMapMax.Text = pic1ColorMapMax_.ToString("F0");
                            }
                            lbChannelNames.Text = chNames;
                            lbPic0Name.Text = pic0ChName;
                            lbPic1Name.Text = pic1ChName;

                            this.pbImagePic0.Width = width0;
                            this.pbImagePic0.Height = height0;
                            // The name label sits directly above its picture.
                            lbPic0Name.Top = pbImagePic0.Top - lbPic0Name.Height;
                            // The replaced bitmaps are no longer shown and are released.
                            Image oldPic0 = this.pbImagePic0.Image;
                            this.pbImagePic0.Image = pic0;
                            if (oldPic0 != null) oldPic0.Dispose();

                            // pbImagePic1 starts 5 pixels right of the first box, the same gap the
                            // width fit allowed for.
                            this.pbImagePic1.Left = pbImagePic0.Left + width0 + 5;
                            this.pbImagePic1.Width = width1;
                            this.pbImagePic1.Height = height1;
                            lbPic1Name.Left = pbImagePic1.Left;
                            lbPic1Name.Top = pbImagePic1.Top - lbPic1Name.Height;
                            Image oldPic1 = this.pbImagePic1.Image;
                            this.pbImagePic1.Image = pic1;
                            if (oldPic1 != null) oldPic1.Dispose();
                        });
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // This will be thrown during shut-down, if the thread is still running or sleeping!
            }
            catch (System.Exception ex)
            {
                // After this message the loop is over, so this thread draws no further frames.
                MessageBox.Show(ex.Message, "EvdeLix crashed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // REGISTER DATA THREAD
        // Register data thread function
        private void framesRegisterDataRunFunction()
        {
            // Drains the register queue without waiting while frames remain and blocks on the
            // semaphore only when it is empty, checking the queue again after each wake-up. Frames
            // without registers are dropped. Only ThreadAbortException is caught here.
            try
            {
                while (true)
                {
                    BltTofApiFrameExt frame = null;
                    lock (framesRegisterDataQueue_)
                    {
                        if (framesRegisterDataQueue_.Count > 0)
                            frame = framesRegisterDataQueue_.Dequeue();
                    }

                    if (frame == null)
                    {
                        framesRegisterDataSemaphore_.WaitOne();
                        continue;
                    }

                    if (frame.registers != null)
                    {
                        // Register data in a frame counts as a working control link, so the logo
                        // turns green.
                        this.Invoke((MethodInvoker)signalControlInterfaceGood);

                        foreach (BltTofRegister register in frame.registers)
                        {
                            // All strings are built on this thread; the delegate below only copies
                            // them into controls.
                            string s_registerName = register.getRegisterName();
                            string s_registerAddress = register.getRegisterAddress();
                            string s_registerValue = register.ToString();
                            string s_registerValueHex = "0x" + register.rawValue.ToString("x");
                            // Each register gets its own synchronous Invoke, followed by a 5 ms
                            // pause before the next register.
                            this.Invoke((MethodInvoker)delegate ()
                            {
                                Console.WriteLine("register address: " + s_registerName + " value: " + s_registerValue);
                                // The value goes into every custom register row of this address,
                                // in hex when the row's hex box is ticked.
                                int registerAddress = bltTofApiExt_.stringToRegisterAddress(s_registerAddress);
                                for (int i = 0; i < CUSTOM_REGS_COUNT; ++i)
                                {
                                    // Rows are matched by resolved address, so every row whose
                                    // text in comboCustomRegsTexts_ resolves to this register is
                                    // updated.
                                    if (bltTofApiExt_.stringToRegisterAddress(comboCustomRegsTexts_[i]) == registerAddress)
                                    {
                                        // The hex form is lower-case with a 0x prefix: a raw value
                                        // of 255 shows as 0xff.
                                        tbCustomRegs_[i].Text = cbCustomRegsChecked_[i] ? s_registerValueHex : s_registerValue;
                                    }
                                }
                                // HDR is field 1 of HDR_MODE, AEC field 3 of INTEGRATION_TIME_GRAY_5_TO_0.
                                if (s_registerName == BltTofRegister.RegisterName.HDR_MODE.ToString())
                                {
                                    cbHdr.Checked = register[1] == 1;
                                }
                                if (s_registerName == BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0.ToString())
                                {
                                    cbAec.Checked = register[3] == 1;
                                }
                            });
                            Thread.Sleep(5);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // This will be thrown during shut-down, if the thread is still running or sleeping!
            }
        }

        /// <summary>
        /// Runs its work on the UI thread through Invoke, so it may be called from any thread. It
        /// empties all four register combos and, when connected, fills each with the device's
        /// register addresses followed by all known register names. The TextChanged handlers are
        /// then called directly with null event arguments so each row reacts to its refreshed list.
        /// The AEC box stays enabled while disconnected and is disabled only when MAXD_STATE
        /// resolves to a negative address.
        /// </summary>
        private void connectionModeChanged()
        {
            this.Invoke((MethodInvoker)delegate()
            {
                comboCustomReg0.Items.Clear();
                comboCustomReg1.Items.Clear();
                comboCustomReg2.Items.Clear();
                comboCustomReg3.Items.Clear();
                cbAec.Enabled = true;
                if (bltTofApiExt_.isConnected)
                {
                    List<int> regAddrs = bltTofApiExt_.getRegisterList();
                    foreach (int addr in regAddrs)
                    {
                        comboCustomReg0.Items.Add(bltTofApiExt_.registerAddressToString(addr));
                        comboCustomReg1.Items.Add(bltTofApiExt_.registerAddressToString(addr));
                        comboCustomReg2.Items.Add(bltTofApiExt_.registerAddressToString(addr));
                        comboCustomReg3.Items.Add(bltTofApiExt_.registerAddressToString(addr));
                    }
                    List<BltTofRegister.RegisterName> allNames = bltTofApiExt_.getAllRegisterAddresses();
                    foreach (var name in allNames)
                    {
                        comboCustomReg0.Items.Add(name.ToString());
                        comboCustomReg1.Items.Add(name.ToString());
                        comboCustomReg2.Items.Add(name.ToString());
                        comboCustomReg3.Items.Add(name.ToString());
                    }

                    comboCustomReg0_TextChanged(comboCustomReg0, null);
                    comboCustomReg1_TextChanged(comboCustomReg1, null);
                    comboCustomReg2_TextChanged(comboCustomReg2, null);
                    comboCustomReg3_TextChanged(comboCustomReg3, null);

                    if (bltTofApiExt_.registerNameToRegisterAddress(BltTofRegister.RegisterName.MAXD_STATE) < 0)
                    {
                        cbAec.Enabled = false;
                    }
                    else
                    {
                        cbAec.Enabled = true;
                    }
                }

            });
        }

        /// <summary>
        /// Convert.ToUInt32 throws on empty, negative, non-numeric or too large text; that shows a
        /// message and sends nothing. Otherwise the logo turns green or red by the status of the
        /// set call.
        /// </summary>
        private void bttnTintSet_Click(object sender, EventArgs e)
        {
            uint intTime = 0;
            try
            {
                intTime = Convert.ToUInt32(tbIntegrationTime.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enter a valid integration time, please."
                    + Environment.NewLine + "(Message: " + ex.Message + ")",
                    "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Status status = bltTofApiExt_.setIntegrationTime(intTime);
            if (status != Status.STATUS_OK)
            {
                signalControlInterfaceBad();
            }
            else
            {
                signalControlInterfaceGood();
            }
        }

        /// <summary>
        /// On success the read value replaces the text box; on failure the box keeps its text and
        /// the logo turns red.
        /// </summary>
        private void bttnTintGet_Click(object sender, EventArgs e)
        {
            uint intTime = 0;
            Status status = bltTofApiExt_.getIntegrationTime(ref intTime);
            if (status == Status.STATUS_OK)
            {
                tbIntegrationTime.Text = intTime.ToString();
                signalControlInterfaceGood();
            }
            else
            {
                signalControlInterfaceBad();
            }

        }

        /// <summary>
        /// Convert.ToSingle uses the current culture, so the decimal separator follows the system
        /// settings; text it cannot parse shows a message and sends nothing.
        /// </summary>
        private void bttnFrameRateSet_Click(object sender, EventArgs e)
        {
            float frameRate = 0;
            try
            {
                frameRate = Convert.ToSingle(tbFrameRate.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enter a valid frame rate, please."
                    + Environment.NewLine + "(Message: " + ex.Message + ")",
                    "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Status status = bltTofApiExt_.setFrameRate(frameRate);
            if (status != Status.STATUS_OK)
            {
                signalControlInterfaceBad();
            }
            else
            {
                signalControlInterfaceGood();
            }
        }

        /// <summary>
        /// frameRate.ToString uses the same current culture, so the shown value can be parsed back
        /// by the Set button.
        /// </summary>
        private void bttnFrameRateGet_Click(object sender, EventArgs e)
        {
            float frameRate = 0;
            Status status = bltTofApiExt_.getFrameRate(ref frameRate);

            if (status == Status.STATUS_OK)
            {
                tbFrameRate.Text = frameRate.ToString();
                signalControlInterfaceGood();
            }
            else
            {
                signalControlInterfaceBad();
            }
        }




        /// <summary>
        /// The row is found by comparing sender with each Set button; a sender that matches none is
        /// ignored.
        /// </summary>
        private void bttnCustomRegSet_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < CUSTOM_REGS_COUNT; ++i)
            {
                if (bttnSetCustomRegs_[i] == sender)
                    break;
            }
            if (i >= CUSTOM_REGS_COUNT)
                return;

            ComboBox cb = comboCustomRegs_[i];
            TextBox tb = tbCustomRegs_[i];
            // A result of -1 means the text is neither a known address nor a register name.
            int addr = bltTofApiExt_.stringToRegisterAddress(cb.Text);
            if (addr == -1)
            {
                MessageBox.Show("Enter a valid register address or name, please.",
                    "Unknown value", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The combo text is rewritten through registerAddressToString before the write.
            cb.Text = bltTofApiExt_.registerAddressToString(addr);
            try
            {
                // writeRegister takes the raw text; a parse failure arrives as an exception and is
                // reported as a bad value. Only a failing status recolours the logo here; success
                // leaves it as it is.
                Status status = bltTofApiExt_.writeRegister(addr, tb.Text);
                if (status != Status.STATUS_OK)
                {
                    signalControlInterfaceBad();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enter a valid register value, please."
                    + Environment.NewLine + "(Message: " + ex.Message + ")",
                    "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Same row lookup and address check as the Set button.
        /// </summary>
        private void bttnCustomRegGet_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < CUSTOM_REGS_COUNT; ++i)
            {
                if (bttnGetCustomRegs_[i] == sender)
                    break;
            }
            if (i >= CUSTOM_REGS_COUNT)
                return;

            ComboBox cb = comboCustomRegs_[i];
            TextBox tb = tbCustomRegs_[i];

            int addr = bltTofApiExt_.stringToRegisterAddress(cb.Text);
            if (addr == -1)
            {
                MessageBox.Show("Enter a valid register address or name, please.",
                    "Unknown value", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            cb.Text = bltTofApiExt_.registerAddressToString(addr);

            // Only a status comes back; the row's text box is filled by
            // framesRegisterDataRunFunction when register data with this address is dequeued.
            Status status = bltTofApiExt_.readRegister(addr);
            if (status != Status.STATUS_OK)
            {
                signalControlInterfaceBad();
            }

        }



        /// <summary>
        /// Puts the first name label below the menu strip when that is visible, places both
        /// pictures under the labels and recomputes the largest picture size: the form width less
        /// 30, so width 1000 gives 970, and the height from the picture top down to 10 pixels above
        /// topMostControl.
        /// </summary>
        private void EvdeLixForm_Resize(object sender, EventArgs e)
        {

            if (msShortcuts.Visible)
            {
                this.lbPic0Name.Top = this.msShortcuts.Bottom + 3;
            }
            else
            {
                this.lbPic0Name.Top = 3;
            }
            this.pbImagePic0.Top = this.lbPic0Name.Bottom;
            this.pbImagePic0.Left = 5;
            this.lbPic0Name.Left = 5;

            maxPbWidth_ = Size.Width - 30;
            maxPbHeight_ = topMostControl.Top - 10 - this.pbImagePic0.Top;

            this.lbPic1Name.Top = this.lbPic0Name.Top;

            this.pbImagePic1.Top = this.lbPic0Name.Bottom;

            // One release makes the image thread redraw the last frame with the new limits even
            // when no new frame is queued.
            this.framesImageDataSemaphore_.Release();
        }

        /// <summary>
        /// Detaching the API events first stops new frames, info events and connection changes
        /// while the threads are being shut down.
        /// </summary>
        private void EvdeLixForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            bltTofApiExt_.frameArrived -= new BltTofApiExt.FrameArrivedHandler(frameArrived);
            bltTofApiExt_.infoEvent -= new BltTofApiExt.InfoEventHandler(infoEvent);
            bltTofApiExt_.connectionModeChangedEvent -= new BltTofApiExt.ConnectionModeChangedEventHandler(connectionModeChanged);



            // Each thread is aborted and then waited for by looping on IsAlive; the run functions
            // catch ThreadAbortException, so they end without a message.
            if (calcStatisticsThread_ != null)
            {
                calcStatisticsThread_.Abort();
                while (calcStatisticsThread_.IsAlive) ;
                calcStatisticsThread_ = null;
            }

            if (frameRateThread_ != null)
            {
                frameRateThread_.Abort();
                while (frameRateThread_.IsAlive) ;
                frameRateThread_ = null;
            }

            if (framesImageDataThread_ != null)
            {
                framesImageDataThread_.Abort();
                while (framesImageDataThread_.IsAlive) ;
                framesImageDataThread_ = null;
            }

            if (framesRegisterDataThread_ != null)
            {
                framesRegisterDataThread_.Abort();
                while (framesRegisterDataThread_.IsAlive) ;
                framesRegisterDataThread_ = null;
            }
        }

        /// <summary>
        /// Green marks a successful exchange with the device; the blink timer fades it back towards
        /// the normal control colour.
        /// </summary>
        private void signalControlInterfaceGood()
        {
            this.pbLogo.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Red marks a failed call and fades the same way.
        /// </summary>
        private void signalControlInterfaceBad()
        {
            this.pbLogo.BackColor = Color.OrangeRed;
        }

        /// <summary>
        /// Each tick moves every colour channel one eighth of the way to SystemColors.Control,
        /// rounding up: red 255 with a control red of 240 gives ceil((7 * 255 + 240) / 8) =
        /// ceil(253.125) = 254.
        /// </summary>
        private void timerBlinkControlInterface_Tick(object sender, EventArgs e)
        {
            int offsetR = 7;
            int offsetG = 7;
            int offsetB = 7;
            Color now = pbLogo.BackColor;
            int now_r = (int)Math.Ceiling((offsetR * now.R + SystemColors.Control.R) / 8.0);
            int now_g = (int)Math.Ceiling((offsetG * now.G + SystemColors.Control.G) / 8.0);
            int now_b = (int)Math.Ceiling((offsetB * now.B + SystemColors.Control.B) / 8.0);
            pbLogo.BackColor = Color.FromArgb(now_r, now_g, now_b);
        }

        /// <summary>
        /// Turns the mean interval in ticks into passes per second: 10,000,000 ticks are one
        /// second, so a mean of 333,333 ticks gives 30.0. With no intervals yet, or a mean of 0, it
        /// returns 0.
        /// </summary>
        private double getDrawRate()
        {
            double e = 0;
            lock (drawIntervals_)
            {
                if (drawIntervals_.Count > 0)
                    e = drawIntervals_.Average();
            }

            if (e > 0)
                return 1.0E7 / e;

            return 0;
        }

        // FRAME RATE THREAD
        private void frameRateRunFunction()
        {
            // Once a second it puts the produced, received and drawn rates into their labels,
            // then, while connected, requests a read of each custom register whose poll box is
            // ticked; the values come back through the register thread.
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);

                    // The strings are formatted on this thread so the Invoke below only sets text.
                    string frameRateProduced = bltTofApiExt_.producedFrameRate.ToString("F1");
                    string frameRateReceived = bltTofApiExt_.receivedFrameRate.ToString("F1");
                    string frameRateDrawn = getDrawRate().ToString("F1");

                    this.Invoke((MethodInvoker)delegate()
                    {
                        lbFrameRateProduced.Text = frameRateProduced;
                        lbFrameRateReceived.Text = frameRateReceived;
                        lbFrameRateDrawn.Text = frameRateDrawn;
                    });

                    if (bltTofApiExt_.isConnected)
                    {
                        for (int i = 0; i < CUSTOM_REGS_COUNT; ++i)
                        {
                            if (cbGetCustomRegs_[i].Checked)
                            {
                                // The row text comes from comboCustomRegsTexts_, and rows whose
                                // text gives a negative address are skipped.
                                int addr = bltTofApiExt_.stringToRegisterAddress(comboCustomRegsTexts_[i]);
                                if (addr >= 0)
                                {
                                    Status status = bltTofApiExt_.readRegister(addr);
                                    if (status != Status.STATUS_OK)
                                    {
                                        // signalControlInterfaceBad changes a control, so this
                                        // worker calls it through Invoke.
                                        this.Invoke((MethodInvoker)signalControlInterfaceBad);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // This will be thrown during shut-down, if the thread is still running or sleeping!
            }
        }
    }
}
