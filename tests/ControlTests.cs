/*
 * Tests of the main window's camera controls; each test uses a new FormRunner that is disposed at
 * the end of its using block. A test sets controls by name, clicks buttons or calls key handlers
 * directly, then checks the result through the connected API, through statistics of the frames it
 * returns, or through the logo colour and dialog text. Clicks that open a modal dialog are started
 * with begin and followed by closeDialog or waitForDialog, and values that the window fills in
 * later are polled with waitFor. The helpers compare frames taken before and after a change and
 * skip frames that may predate it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;
using EvdeLix.Properties;
using Xunit;

namespace EvdeLix.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Mean of a channel over the top 20 rows, where the ball never passes.
        /// </summary>
        static double wallMean(FormRunner runner, ChannelId id)
        {
            // Index 0 is taken as the newest frame, as skipFrames also relies on; the channel data
            // is in row order, so the first 20 * X_RES values are rows 0 to 19.
            BltTofApiFrameExt frame = runner.api.getFrameFromHistory(0);
            return frame.channelExts.Single(c => c.id == id).data.Take(20 * SimulatedCamera.X_RES).Average();
        }

        /// <summary>
        /// Waits until the camera has produced frames after a change.
        /// </summary>
        static void skipFrames(FormRunner runner)
        {
            uint now = runner.api.getFrameFromHistory(0).frameCounter;
            // Waits for a counter of at least now + 2 (e.g. 12 after 10), so a frame that may have
            // been made before the change took effect is skipped.
            runner.waitFor(() => runner.api.getFrameFromHistory(0).frameCounter > now + 1, "new frames");
        }

        static Color clickAndGetLogo(FormRunner runner, string textBox, string text, string button)
        {
            // Types, clicks and reads the logo in one ui call, so the colour is read right after
            // the click, before it fades back.
            return runner.ui(() =>
            {
                runner.get<TextBox>(textBox).Text = text;
                runner.get<Button>(button).PerformClick();
                return runner.get<PictureBox>("pbLogo").BackColor;
            });
        }

        [Fact]
        public void IntegrationTimeSetAndGetChangeTheCamera()
        {
            using (var runner = new FormRunner())
            {
                // wallMean needs a frame in the history.
                runner.waitFor(() => runner.api.getFrameFromHistory(0) != null, "a frame");
                double before = wallMean(runner, ChannelId.Amplitude);
                Assert.Equal(Color.LightGreen, clickAndGetLogo(runner, "tbIntegrationTime", "2000", "bttnTintSet"));
                skipFrames(runner);
                // Doubling the integration time should double the wall amplitude (e.g. 1000 to
                // 2000 gives a ratio of 2); the 1.8..2.2 band absorbs noise.
                Assert.InRange(wallMean(runner, ChannelId.Amplitude) / before, 1.8, 2.2);
                // The box is cleared first, so the text checked next must come from the Get
                // button.
                runner.ui(() => runner.get<TextBox>("tbIntegrationTime").Text = "");
                runner.click("bttnTintGet");
                Assert.Equal("2000", runner.text("tbIntegrationTime"));
                runner.ui(() => runner.get<TextBox>("tbIntegrationTime").Text = "1500");
                // Calls the box's KeyDown handler directly with Enter and no sender; the API is
                // then read to show that Enter sets the value like the button.
                runner.call("tbTint_KeyDown", null, new KeyEventArgs(Keys.Enter));
                uint time = 0;
                runner.api.getIntegrationTime(ref time);
                Assert.Equal(1500u, time);
            }
        }

        [Fact]
        public void FrameRateSetAndGetChangeTheProducedRate()
        {
            using (var runner = new FormRunner())
            {
                Assert.Equal(Color.LightGreen, clickAndGetLogo(runner, "tbFrameRate", "25", "bttnFrameRateSet"));
                // The produced-rate label is polled with a longer limit of 5, then must lie within
                // 20..30 for the 25 Hz written.
                runner.waitFor(() => double.Parse(runner.get<Label>("lbFrameRateProduced").Text) > 20, "the new rate", 5);
                Assert.InRange(double.Parse(runner.text("lbFrameRateProduced")), 20, 30);
                runner.ui(() => runner.get<TextBox>("tbFrameRate").Text = "");
                runner.click("bttnFrameRateGet");
                Assert.Equal("25", runner.text("tbFrameRate"));
            }
        }

        [Fact]
        public void BadTextGivesAParseErrorAndRefusedValuesTurnTheLogoRed()
        {
            using (var runner = new FormRunner())
            {
                foreach (var box in new[] { Tuple.Create("tbIntegrationTime", "bttnTintSet"), Tuple.Create("tbFrameRate", "bttnFrameRateSet") })
                {
                    runner.ui(() => runner.get<TextBox>(box.Item1).Text = "abc");
                    // The click is started with begin because it shows a modal "Parse error"
                    // dialog, which closeDialog then reads and closes.
                    runner.begin(() => runner.get<Button>(box.Item2).PerformClick());
                    Assert.Contains("Enter a valid", runner.closeDialog("Parse error"));
                    // 0 parses but is out of range for both registers (integration time 1..4000,
                    // frame rate 50..6000 in 0.01 Hz), so the write is refused and the logo turns
                    // OrangeRed.
                    Assert.Equal(Color.OrangeRed, clickAndGetLogo(runner, box.Item1, "0", box.Item2));
                }
                // The logo fades back from red.
                System.Threading.Thread.Sleep(2000);
                Color logo = runner.ui(() => runner.get<PictureBox>("pbLogo").BackColor);
                // Only the green component is compared: OrangeRed has green 69, far from the
                // control colour, so a tolerance of 8 shows the fade has finished.
                Assert.InRange(Math.Abs(logo.G - SystemColors.Control.G), 0, 8);
                // An error that the API reports turns it red too.
                Assert.Equal(Color.OrangeRed, runner.ui(() =>
                {
                    // 0x99 is no address in the register table, so the read fails inside the same
                    // ui call and the logo is checked before it can fade.
                    runner.api.readRegister(0x99);
                    return runner.get<PictureBox>("pbLogo").BackColor;
                }));
            }
        }

        [Fact]
        public void AecAndHdrWriteTheirFlagsAndGetShowsTheCamerasState()
        {
            using (var runner = new FormRunner())
            {
                BltTofRegister register;
                runner.ui(() => runner.get<CheckBox>("cbAec").Checked = true);
                runner.api.readRegister(BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0, out register, 1);
                // Checking AEC sets the last field of this register: gray step 8, gray enable 0,
                // binning 0, AEC 1.
                Assert.Equal("8 0 0 1", register.ToString());

                // Raw 4 | 1 << 4 is 20, since << binds tighter than |: ratio 4 and HDR enabled.
                runner.api.writeRegister(new BltTofRegister(BltTofRegister.RegisterName.HDR_MODE, 4 | 1 << 4));
                // Raw 8 keeps gray step 8 and clears the AEC bit (bit 8), so the camera's state
                // now differs from the checkboxes.
                runner.api.writeRegister(new BltTofRegister(BltTofRegister.RegisterName.INTEGRATION_TIME_GRAY_5_TO_0, 8));
                runner.click("bttnAECGet");
                // The checkboxes update after the click returns, so they are polled.
                runner.waitFor(() => runner.get<CheckBox>("cbHdr").Checked && !runner.get<CheckBox>("cbAec").Checked, "the camera's state");
                runner.api.readRegister(BltTofRegister.RegisterName.HDR_MODE, out register, 1);
                // Reading back shows that Get changed no register.
                Assert.Equal("4 1", register.ToString());
            }
        }

        [Fact]
        public void AecIsDisabledOnACameraWithoutMaxdState()
        {
            using (var runner = new FormRunner())
            {
                Assert.True(runner.ui(() => runner.get<CheckBox>("cbAec").Enabled));
                runner.api.disconnect();
                // A camera built without MAXD_STATE must disable AEC and drop that name from the
                // custom register list.
                runner.api.connect(new SimulatedCamera(BltTofRegister.RegisterName.MAXD_STATE));
                Assert.False(runner.ui(() => runner.get<CheckBox>("cbAec").Enabled));
                Assert.DoesNotContain("MAXD_STATE", runner.ui(() => runner.get<ComboBox>("comboCustomReg0").Items.Cast<string>().ToList()));
            }
        }

        [Fact]
        public void CustomRegisterRowsSetGetAndAutoGetValues()
        {
            using (var runner = new FormRunner())
            {
                runner.ui(() => runner.get<ComboBox>("comboCustomReg0").Text = "INTEGRATION_TIME");
                // Picking a register by name shows its layout description as the value box's
                // tooltip.
                Assert.Contains("Integration time", runner.ui(() => runner.get<ToolTip[]>("tipCustomRegs_")[0].GetToolTip(runner.get<TextBox>("tbCustomReg0"))));
                runner.ui(() => runner.get<TextBox>("tbCustomReg0").Text = "1500");
                runner.click("bttnCustomRegSet0");
                // After Set the register text is rewritten as its canonical address with four hex
                // digits.
                Assert.Equal("0x0020", runner.text("comboCustomReg0"));
                uint time = 0;
                runner.api.getIntegrationTime(ref time);
                Assert.Equal(1500u, time);

                runner.ui(() => runner.get<TextBox>("tbCustomReg0").Text = "");
                runner.click("bttnCustomRegGet0");
                // Get fills the box later, so it is polled.
                runner.waitFor(() => runner.get<TextBox>("tbCustomReg0").Text == "1500", "the value");
                runner.ui(() => runner.get<CheckBox>("cbCustomRegHex0").Checked = true);
                runner.call("tbCustomRegAddr0_KeyDown", null, new KeyEventArgs(Keys.Enter));
                // With hex on, 1500 reads back as 0x5dc; Enter in the address box also triggers a
                // read.
                runner.waitFor(() => runner.get<TextBox>("tbCustomReg0").Text == "0x5dc", "the value in hex");

                // A register of several fields, written with Enter in the value box.
                runner.ui(() =>
                {
                    runner.get<ComboBox>("comboCustomReg1").Text = "hdr_mode";
                    // A lower-case name and fields in decimal and hex: ratio 3, enable 1, so raw 3
                    // | 1 << 4 = 19.
                    runner.get<TextBox>("tbCustomReg1").Text = "3 0x1";
                });
                runner.call("tbCustomRegValue1_KeyDown", null, new KeyEventArgs(Keys.Enter));
                BltTofRegister register;
                runner.api.readRegister(BltTofRegister.RegisterName.HDR_MODE, out register, 1);
                Assert.Equal(3u | 1 << 4, register.rawValue);

                // "auto get" follows the camera every second.
                runner.ui(() =>
                {
                    // 33 is 0x21, FRAME_RATE; with auto get the box follows the camera's rate in
                    // 0.01 Hz units, so 20 Hz shows 2000 and 12.5 Hz shows 1250.
                    runner.get<ComboBox>("comboCustomReg2").Text = "33";
                    runner.get<CheckBox>("cbCustomRegGet2").Checked = true;
                });
                runner.api.setFrameRate(20);
                runner.waitFor(() => runner.get<TextBox>("tbCustomReg2").Text == "2000", "the automatic value", 5);
                runner.api.setFrameRate(12.5f);
                runner.waitFor(() => runner.get<TextBox>("tbCustomReg2").Text == "1250", "the next automatic value", 5);
            }
            // Reload reads the stored settings, showing that row 0's address was saved by the time
            // the runner was disposed.
            Settings.Default.Reload();
            Assert.Equal("0x0020", Settings.Default.customRegAddr0);
        }

        [Fact]
        public void RegisterTextIsReadAsNameDecimalOrHex()
        {
            using (var runner = new FormRunner())
            {
                // A name in any case, decimal 33 and hex with or without padding all name
                // FRAME_RATE and leave the box white.
                foreach (string text in new[] { "FRAME_RATE", "frame_rate", "33", "0x21", "0x0021" })
                {
                    runner.ui(() => runner.get<ComboBox>("comboCustomReg3").Text = text);
                    Assert.Equal(Color.White, runner.ui(() => runner.get<ComboBox>("comboCustomReg3").BackColor));
                }
                // Empty text, an unknown name or address, a negative number and a bare 0x turn the
                // box orange, and Set then refuses with a dialog.
                foreach (string text in new[] { "", "bogus", "0x99", "-1", "0x" })
                {
                    runner.ui(() => runner.get<ComboBox>("comboCustomReg3").Text = text);
                    Assert.Equal(Color.Orange, runner.ui(() => runner.get<ComboBox>("comboCustomReg3").BackColor));
                }
                runner.begin(() => runner.get<Button>("bttnCustomRegSet3").PerformClick());
                Assert.Contains("valid register address", runner.closeDialog("Unknown value"));

                // HDR_MODE has two fields: a 4-bit ratio and a 1-bit enable.
                foreach (string text in new[] { "1 2 3", "16 0", "a 1" })
                {
                    runner.ui(() =>
                    {
                        runner.get<ComboBox>("comboCustomReg3").Text = "HDR_MODE";
                        runner.get<TextBox>("tbCustomReg3").Text = text;
                    });
                    runner.begin(() => runner.get<Button>("bttnCustomRegSet3").PerformClick());
                    Assert.Contains("valid register value", runner.closeDialog("Parse error"));
                }
            }
        }

        [Fact]
        public void ToolsMenuResetsSavesAndRestoresTheRegisterMap()
        {
            using (var runner = new FormRunner())
            {
                uint time = 0;
                // Save stores 1500; reset reloads it over the 3000 written after it; restoring the
                // register map then gives the default 1000.
                runner.api.setIntegrationTime(1500);
                runner.begin(() => runner.get<ToolStripMenuItem>("itemSaveRegMap").PerformClick());
                runner.closeDialog("Success");
                runner.api.setIntegrationTime(3000);
                runner.click("itemReset");
                runner.api.getIntegrationTime(ref time);
                Assert.Equal(1500u, time);
                runner.begin(() => runner.get<ToolStripMenuItem>("itemRestoreRegMap").PerformClick());
                runner.closeDialog("Success");
                runner.api.getIntegrationTime(ref time);
                Assert.Equal(1000u, time);
            }
        }

        [Fact]
        public void SensorInformationListsTheCamerasIdentity()
        {
            using (var runner = new FormRunner())
            {
                // The info text must hold the device type and the listed values; after disconnect
                // the same item only asks to connect first.
                runner.click("itemSensorInfo");
                string info = runner.closeDialog("");
                Assert.Contains("Device type:", info);
                Assert.Contains("0x5a", info);
                Assert.Contains("127.0.0.1", info);
                runner.api.disconnect();
                runner.begin(() => runner.get<ToolStripMenuItem>("itemSensorInfo").PerformClick());
                Assert.Equal("Press 'Connect' first, please", runner.closeDialog(""));
            }
        }

        [Fact]
        public void GlobalOffsetPromptShowsAndSetsTheOffset()
        {
            using (var runner = new FormRunner())
            {
                runner.waitFor(() => runner.api.getFrameFromHistory(0) != null, "a frame");
                double before = wallMean(runner, ChannelId.Distance);
                runner.begin(() => runner.get<ToolStripMenuItem>("itemSetOffset").PerformClick());
                answer(runner, "0", "100", DialogResult.OK);
                skipFrames(runner);
                // An offset of 100 should raise the mean wall distance by about 100; the 95..105
                // band absorbs noise.
                Assert.InRange(wallMean(runner, ChannelId.Distance) - before, 95, 105);

                // After a parse error the prompt comes again.
                runner.begin(() => runner.get<ToolStripMenuItem>("itemSetOffset").PerformClick());
                // The prompt now shows the current offset, 100; bad text gives a parse error and
                // the prompt opens again, where Cancel keeps 100.
                answer(runner, "100", "abc", DialogResult.OK);
                Assert.Contains("Enter a valid offset", runner.closeDialog("Parse error"));
                answer(runner, "100", "", DialogResult.Cancel);
                float offset = 0;
                runner.api.getGlobalOffset(ref offset);
                Assert.Equal(100f, offset);
            }
        }

        /// <summary>
        /// Checks the offset prompt's text, types an answer and presses a button.
        /// </summary>
        static void answer(FormRunner runner, string shown, string text, DialogResult button)
        {
            Form prompt = runner.waitForDialog("Set the new global offset");
            // The prompt is handled through its own Invoke; it has a single text box, and the
            // button is picked by its DialogResult.
            prompt.Invoke((Action)(() =>
            {
                TextBox box = prompt.Controls.OfType<TextBox>().Single();
                Assert.Equal(shown, box.Text);
                box.Text = text;
                prompt.Controls.OfType<Button>().Single(b => b.DialogResult == button).PerformClick();
            }));
        }
    }
}
