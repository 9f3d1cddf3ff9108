/*
 * Drives the visualizer window through FormRunner against the simulated camera and checks what the
 * display shows. It covers grey and coloured channels and scaling, per-picture settings that
 * survive a restart, and the manual and automatic colour range. It also covers hover, click and
 * drag selection with statistics, the statistics window size, the data header, saving images and
 * switching frame modes. Each test opens its own window with settings reset unless it passes
 * false, so a window started that way sees what an earlier one saved. Controls and private fields
 * are reached by name through reflection, and form work runs on the window's thread through
 * runner.ui, while waitFor polls until background frames have updated the labels.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;
using EvdeLix.Properties;
using Xunit;

namespace EvdeLix.Tests
{
    public class DisplayTests
    {
        /// <summary>
        /// Multi-channel labels hold one line per channel joined by this separator, e.g.
        /// "Distance:" + nl + "Amplitude:" in the default mode.
        /// </summary>
        static string nl = Environment.NewLine;

        [Fact]
        public void ChannelsAreDrawnGreyOrColouredAndSmallBoxesGetWholeChannels()
        {
            using (var runner = new FormRunner())
            {
                runner.waitForImages();
                Assert.Equal("Distance:" + nl + "Amplitude:", runner.text("lbChannelNames"));
                runner.ui(() =>
                {
                    // The bitmaps are sampled inside runner.ui so they are read on the thread that
                    // owns the window.
                    var distance = (Bitmap)runner.get<PictureBox>("pbImagePic0").Image;
                    var amplitude = (Bitmap)runner.get<PictureBox>("pbImagePic1").Image;
                    // Samples the middle column of row 2 in each picture; a pixel with equal R, G
                    // and B is grey.
                    Color c = distance.GetPixel(distance.Width / 2, 2), g = amplitude.GetPixel(amplitude.Width / 2, 2);
                    Assert.False(c.R == c.G && c.G == c.B, "distance is coloured");
                    Assert.True(g.R == g.G && g.G == g.B, "amplitude is grey");
                });
                // A box smaller than the channel gives scale 0, which draws the channel at scale 1.
                runner.ui(() =>
                {
                    // Shrinks the picture box limits by writing the form's private fields
                    // directly; the frame drawn next is expected to use the smaller box.
                    runner.set("maxPbHeight_", 50);
                    runner.set("maxPbWidth_", 50);
                });
                // At scale 1 the image is exactly X_RES by Y_RES, the simulated camera's channel
                // size.
                runner.waitFor(() => runner.get<PictureBox>("pbImagePic0").Image.Size == new Size(SimulatedCamera.X_RES, SimulatedCamera.Y_RES), "an image at scale 1");
            }
        }

        [Fact]
        public void DisplaySettingsChangeTheImagesAndAreKept()
        {
            using (var runner = new FormRunner())
            {
                runner.ui(() =>
                {
                    // Picture 1 is switched to channel 0, distance, with automatic colour range
                    // and mirroring, so it should match picture 0 flipped.
                    runner.get<NumericUpDown>("numPic1Channel").Value = 0;
                    runner.get<CheckBox>("cbPic1ColorMapAuto").Checked = true;
                    runner.get<CheckBox>("cbPic1Mirror").Checked = true;
                });
                // The name label turning to Distance shows the channel switch has been applied.
                runner.waitFor(() => runner.get<Label>("lbPic1Name").Text == "Distance", "the channel's name");
                // Clearing picture 1 makes waitForImages wait for an image drawn with the new
                // settings instead of passing on the old one.
                runner.ui(() => runner.get<PictureBox>("pbImagePic1").Image = null);
                runner.waitForImages();
                // Both pictures show the same frame and range: picture 1 is picture 0 flipped.
                runner.ui(() =>
                {
                    var pic0 = (Bitmap)runner.get<PictureBox>("pbImagePic0").Image;
                    var pic1 = (Bitmap)runner.get<PictureBox>("pbImagePic1").Image;
                    // Every seventh column of the middle row is compared with its mirror column:
                    // for a width of 320, x = 0 pairs with 319 and x = 7 with 312.
                    for (int x = 0; x < pic0.Width; x += 7)
                    {
                        Assert.Equal(pic0.GetPixel(x, pic0.Height / 2), pic1.GetPixel(pic1.Width - 1 - x, pic1.Height / 2));
                    }
                });
            }
            // false keeps the settings, so this window starts with what the first window stored.
            using (var runner = new FormRunner(false))
            {
                Assert.Equal(0, runner.ui(() => runner.get<NumericUpDown>("numPic1Channel").Value));
                Assert.True(runner.ui(() => runner.get<CheckBox>("cbPic1Mirror").Checked && runner.get<CheckBox>("cbPic1ColorMapAuto").Checked));
            }
        }

        [Fact]
        public void ManualColorMapFallsBackTo0To3000OnBadText()
        {
            using (var runner = new FormRunner())
            {
                // Builds a snapshot such as "500..2000 White White": the stored minimum and
                // maximum, then the names of the two text boxes' background colours.
                Func<string> state = () => runner.ui(() => runner.get<double>("pic1ColorMapMin_") + ".." + runner.get<double>("pic1ColorMapMax_")
                    + " " + runner.get<TextBox>("tbPic1ColorMapMin").BackColor.Name + " " + runner.get<TextBox>("tbPic1ColorMapMax").BackColor.Name);
                // An unreadable minimum alone turns only its box orange and leaves the stored
                // range at 0..65535.
                runner.ui(() => runner.get<TextBox>("tbPic1ColorMapMin").Text = "abc");
                Assert.Equal("0..65535 Orange White", state());
                // With both boxes unreadable the range falls back to 0..3000.
                runner.ui(() => runner.get<TextBox>("tbPic1ColorMapMax").Text = "x");
                Assert.Equal("0..3000 Orange Orange", state());
                runner.ui(() =>
                {
                    // A minimum above the maximum is rejected the same way: both boxes turn orange
                    // and the range stays 0..3000.
                    runner.get<TextBox>("tbPic1ColorMapMin").Text = "500";
                    runner.get<TextBox>("tbPic1ColorMapMax").Text = "400";
                });
                Assert.Equal("0..3000 Orange Orange", state());
                // Once the maximum exceeds the minimum both values are taken, both boxes turn
                // white and the maximum text is saved in the settings.
                runner.ui(() => runner.get<TextBox>("tbPic1ColorMapMax").Text = "2000");
                Assert.Equal("500..2000 White White", state());
                Assert.Equal("2000", Settings.Default.pic1ColorMapMax);
            }
        }

        [Fact]
        public void AutoColorMapShowsTheRangeInUse()
        {
            using (var runner = new FormRunner())
            {
                runner.waitForImages();
                // The automatic range reaches the text boxes only after a frame has been measured,
                // so the minimum is waited on until it leaves 0.
                runner.waitFor(() => runner.text("tbPic0ColorMapMin") != "0", "the range");
                runner.ui(() =>
                {
                    double min = double.Parse(runner.text("tbPic0ColorMapMin")), max = double.Parse(runner.text("tbPic0ColorMapMax"));
                    // The minimum must lie in 1000..2500 and the maximum in 2500..5000, the
                    // distances the simulated scene is expected to span.
                    Assert.InRange(min, 1000, 2500);
                    Assert.InRange(max, 2500, 5000);
                });
            }
        }

        /// <summary>
        /// Mouse event at pixel (x, y) of a picture showing a whole channel.
        /// </summary>
        static MouseEventArgs at(FormRunner runner, MouseButtons button, double x, double y)
        {
            // The width is read on the UI thread; both coordinates are scaled by width over X_RES,
            // which relies on the channel being drawn with one scale for both axes.
            int width = runner.ui(() => runner.get<PictureBox>("pbImagePic0").Width);
            // Rounding up keeps a fractional position inside the wanted pixel: at scale 1.5, pixel
            // 5 gives 7.5, sent as 8 (8 / 1.5 is about 5.3) rather than 7 (about 4.7, pixel 4).
            return new MouseEventArgs(button, 1, (int)Math.Ceiling(x * width / SimulatedCamera.X_RES), (int)Math.Ceiling(y * width / SimulatedCamera.X_RES), 0);
        }

        [Fact]
        public void HoverClickSelectionAndStatisticsShowThePixels()
        {
            using (var runner = new FormRunner())
            {
                runner.waitForImages();
                var pb = runner.get<PictureBox>("pbImagePic0");
                // A move with no button pressed is a hover: it fills the hover position and value
                // labels.
                runner.call("pb_MouseMove", pb, at(runner, MouseButtons.None, 5, 5));
                // Two channels give two lines: distance ends in " mm", amplitude has no unit.
                runner.waitFor(() => runner.get<Label>("lbMouseHoverValue").Text.Split(new[] { nl }, StringSplitOptions.None).Select(l => l.EndsWith(" mm")).SequenceEqual(new[] { true, false }), "hover values");
                Assert.Equal("(5, 5):", runner.text("lbMouseHoverPos"));

                // A wall pixel: 2500 mm away along the optical axis, 3817 mm along its ray.
                runner.call("pbImagePic0_MouseDown", pb, at(runner, MouseButtons.Left, 5, 5));
                // Down and up on the same pixel make a single click, shown as "(5, 5)" without a
                // colon.
                runner.call("pbImagePic0_MouseUp", pb, at(runner, MouseButtons.Left, 5, 5));
                Assert.Equal("(5, 5)", runner.text("lbMouseClickPos"));
                // Statistics need several frames to gather, so up to 5 s is allowed.
                runner.waitFor(() => runner.get<Label>("lbStatsStdDev").Text.Contains(" mm"), "statistics", 5);
                string[] averages = runner.text("lbStatsAverage").Split(new[] { nl }, StringSplitOptions.None);
                Assert.Equal(2, averages.Length);
                // Only the distance line is checked, within a band of 3750..3890 mm around the
                // 3817 mm ray length.
                Assert.InRange(double.Parse(averages[0].Replace(" mm", "")), 3750, 3890);
                // The first standard deviation line, the distance channel's spread, must lie
                // between 5 and 80 mm.
                Assert.InRange(double.Parse(runner.text("lbStatsStdDev").Split(new[] { nl }, StringSplitOptions.None)[0].Replace(" mm", "")), 5, 80);
                runner.waitFor(() => runner.get<Label>("lbMouseClickValue").Text.Contains(" mm"), "the clicked value");

                // Dragging from (2, 2) to (8, 6) selects a rectangle, drawn red.
                runner.call("pbImagePic0_MouseDown", pb, at(runner, MouseButtons.Left, 2, 2));
                // A move with the left button held between down and up makes a drag rather than a
                // click.
                runner.call("pb_MouseMove", pb, at(runner, MouseButtons.Left, 8, 6));
                runner.call("pbImagePic0_MouseUp", pb, at(runner, MouseButtons.Left, 8, 6));
                Assert.Equal("Selection:", runner.text("lbClickSelectionPos"));
                // A rectangle shows both corners, and the labels switch from a single pixel to a
                // selection.
                Assert.Equal("(2, 2)-(8, 6):", runner.text("lbMouseClickPos"));
                runner.waitFor(() =>
                {
                    var image = (Bitmap)pb.Image;
                    // Integer scale of the drawn image; pixel row 2 starts at y = 2 * scale, so at
                    // scale 4 the checked pixel (10, 7) is one row above the selection's top edge
                    // and two pixels inside its left column.
                    int scale = image.Width / SimulatedCamera.X_RES;
                    return image.GetPixel(scale * 2 + 2, scale * 2 - 1).ToArgb() == Color.Red.ToArgb();
                }, "the red box");

                // A selection that leaves the channel gives a blank line a channel.
                runner.ui(() =>
                {
                    // Writing the private drag fields moves the selection from column 150 to
                    // X_RES, one past the last column, without any mouse event.
                    runner.set("mouseDownPosX_", 150);
                    runner.set("mouseUpPosX_", SimulatedCamera.X_RES);
                });
                runner.waitFor(() => runner.get<Label>("lbMouseClickValue").Text == " " + nl + " ", "blank values");

                // A right click deselects.
                runner.call("pbImagePic0_MouseDown", pb, at(runner, MouseButtons.Right, 5, 5));
                runner.waitFor(() => runner.get<Label>("lbMouseClickValue").Text == "", "no clicked value");
                // The pause lets background statistics work catch up, so the empty average shows
                // it stays cleared rather than merely not yet updated.
                System.Threading.Thread.Sleep(2000);
                Assert.Equal("", runner.text("lbStatsAverage"));

                // A channel that the frame lacks, chosen before the next frame is drawn, selects
                // nothing.
                foreach (int channel in new[] { 4, -1 })
                {
                    runner.ui(() =>
                    {
                        // Choosing the channel and dragging in one UI call leaves no gap in which
                        // a new frame could be drawn.
                        runner.get<NumericUpDown>("numPic0Channel").Value = channel;
                        runner.call("pbImagePic0_MouseDown", pb, at(runner, MouseButtons.Left, 5, 5));
                        runner.call("pb_MouseMove", pb, at(runner, MouseButtons.Left, 8, 6));
                        runner.call("pbImagePic0_MouseUp", pb, at(runner, MouseButtons.Left, 8, 6));
                    });
                    // "(#, #)" is the position text when the selection is dropped.
                    Assert.Equal("(#, #)", runner.text("lbMouseClickPos"));
                }
            }
        }

        [Fact]
        public void StatisticsWindowTakes1To100Frames()
        {
            using (var runner = new FormRunner())
            {
                // Zero, 101 and text all fall outside 1..100: each turns the box orange and keeps
                // the window at 5 frames.
                foreach (string bad in new[] { "0", "101", "abc" })
                {
                    runner.ui(() => runner.get<TextBox>("txtStatsFrameCount").Text = bad);
                    Assert.Equal(Color.Orange, runner.ui(() => runner.get<TextBox>("txtStatsFrameCount").BackColor));
                    Assert.Equal(5, runner.get<int>("statisticsWindowSize_"));
                }
                // 100, the upper bound, is accepted and saved as text in the settings.
                runner.ui(() => runner.get<TextBox>("txtStatsFrameCount").Text = "100");
                Assert.Equal(Color.White, runner.ui(() => runner.get<TextBox>("txtStatsFrameCount").BackColor));
                Assert.Equal(100, runner.get<int>("statisticsWindowSize_"));
                Assert.Equal("100", Settings.Default.statsWindowWidth);
            }
        }

        [Fact]
        public void DataHeaderFollowsTheFrames()
        {
            using (var runner = new FormRunner())
            {
                // The counter stays "0" until the first frame arrives; a later, higher number
                // shows frames keep coming.
                runner.waitFor(() => runner.get<Label>("lblFrameCounter").Text != "0", "a frame number");
                int first = int.Parse(runner.text("lblFrameCounter"));
                runner.waitFor(() => int.Parse(runner.get<Label>("lblFrameCounter").Text) > first, "the next frame number");
                foreach (string label in new[] { "lbTempMain", "lbTempLed" })
                {
                    // Each temperature label reads "C/F"; splitting on '/' gives both values.
                    double[] temperature = runner.text(label).Split('/').Select(double.Parse).ToArray();
                    Assert.InRange(temperature[0], 20, 60);
                    // Fahrenheit must equal Celsius * 9 / 5 + 32 to 0 decimal places, e.g. 40
                    // gives 104.
                    Assert.Equal(temperature[0] * 9 / 5 + 32, temperature[1], 0);
                }
                // The produced rate needs a few seconds of frames to rise above 8; it and the
                // received rate are then expected between 8 and 12.
                runner.waitFor(() => double.Parse(runner.get<Label>("lbFrameRateProduced").Text) > 8, "the produced rate", 5);
                Assert.InRange(double.Parse(runner.text("lbFrameRateProduced")), 8, 12);
                Assert.InRange(double.Parse(runner.text("lbFrameRateReceived")), 8, 12);
                // The drawn rate is only required to be positive.
                Assert.True(double.Parse(runner.text("lbFrameRateDrawn")) > 0);
            }
        }

        [Fact]
        public void ImageMenuSavesPngAndJpegFilesOfTheShownImages()
        {
            // Saves go to PNGs and JPEGs folders under the current directory, so a fresh temporary
            // folder is made the current directory.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                using (var runner = new FormRunner())
                {
                    runner.waitForImages();
                    runner.click("itemSavePng");
                    runner.click("itemSaveJpeg");
                    // Each menu item saves one file per picture, so each folder ends with two.
                    runner.waitFor(() => Directory.Exists("JPEGs") && Directory.GetFiles("JPEGs").Length == 2 && Directory.GetFiles("PNGs").Length == 2, "the files");
                    Size shown = runner.ui(() => runner.get<PictureBox>("pbImagePic0").Image.Size);
                    // Files are named by channel; Single fails unless exactly one distance PNG
                    // exists.
                    string distance = Directory.GetFiles("PNGs", "*_Distance.png").Single();
                    Assert.Single(Directory.GetFiles("PNGs", "*_Amplitude.png"));
                    Assert.Equal(2, Directory.GetFiles("JPEGs", "*.jpeg").Length);
                    using (var image = Image.FromFile(distance))
                    {
                        // The saved PNG has the size of the image shown, not of the raw channel.
                        Assert.Equal(shown, image.Size);
                    }
                    // A higher camera frame rate shortens the 100-frame save.
                    runner.api.setFrameRate(50);
                    runner.click("itemsave100PNGs");
                    // 2 earlier files plus 100 pairs gives 202 PNGs; up to 30 s is allowed.
                    runner.waitFor(() => Directory.GetFiles("PNGs").Length == 202, "100 more pairs", 30);
                    // Closing while an image is being saved would show an error box: let the pass end.
                    int drawn = int.Parse(runner.text("lblFrameCounter"));
                    runner.waitFor(() => int.Parse(runner.get<Label>("lblFrameCounter").Text) > drawn + 1, "two more frames");
                }
            }
            finally
            {
                // The old directory is restored first, since a current directory inside the folder
                // can block deleting it.
                Environment.CurrentDirectory = old;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FrameModeMenuChangesTheChannels()
        {
            using (var runner = new FormRunner())
            {
                // Each row pairs a menu item with the channel names it should bring; XYZ appears
                // twice so switching back from a mode with more channels is covered, and the
                // current-config item ends on Distance Amplitude.
                var modes = new[,]
                {
                    { "itemSetXYZ", "X Y Z" }, { "itemSetDistAmpFlags", "Distance Amplitude Flags" }, { "itemSetXYZAmp", "X Y Z Amplitude" },
                    { "itemSetDistAmpColor", "Distance Amplitude Color" }, { "itemSetXYZAmpFlags", "X Y Z Amplitude Flags" },
                    { "itemSetDistAmp", "Distance Amplitude" }, { "itemSetXYZ", "X Y Z" }, { "itemSetCurrentConfig", "Distance Amplitude" }
                };
                for (int i = 0; i < modes.GetLength(0); ++i)
                {
                    runner.click(modes[i, 0]);
                    // "X Y Z" becomes "X:", "Y:" and "Z:" joined by nl, the label's layout.
                    string names = string.Join(nl, modes[i, 1].Split(' ').Select(n => n + ":"));
                    runner.waitFor(() => runner.get<Label>("lbChannelNames").Text == names, modes[i, 1]);
                }
                // After the last switch picture 0 shows Distance again.
                Assert.Equal("Distance", runner.text("lbPic0Name"));
            }
        }
    }
}
