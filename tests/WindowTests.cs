/*
 * Checks the window's behaviour apart from the images: help buttons and the About entry open
 * dialogs with text, and command-line arguments choose the window's place and layout. It also
 * checks that moved bounds survive a restart and that closing stops the form's worker threads and
 * clears the API's frameArrived field. Dialogs are opened with begin or beginCall, which do not
 * wait, because a modal dialog holds the UI thread until closeDialog finds it by caption and
 * closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;
using Xunit;

namespace EvdeLix.Tests
{
    public class WindowTests
    {
        [Fact]
        public void HelpButtonsAndLogoShowTheirTexts()
        {
            using (var runner = new FormRunner())
            {
                // Each row pairs a help button with the caption of the dialog it opens.
                var helps = new[,]
                {
                    { "bttnHelpAnalysis", "Data analysis" }, { "bttnHelpDisplay", "Display" },
                    { "bttnHelpDataInterface", "Data interface information" }, { "bttnHelpTint", "Integration time and frame rate" },
                    { "bttnHelpCustomRegs", "Custom register reading/writing" }
                };
                for (int i = 0; i < helps.GetLength(0); ++i)
                {
                    // A local per iteration: the lambda runs later on the UI thread, and i is one
                    // variable shared by all iterations.
                    string button = helps[i, 0];
                    runner.begin(() => runner.get<Button>(button).PerformClick());
                    Assert.NotEmpty(runner.closeDialog(helps[i, 1]));
                }
                // The About handler is called directly with a null sender.
                runner.beginCall("showAbout_Click", null, EventArgs.Empty);
                Assert.Contains("Velbeza ToF Visualizer V1.0.0", runner.closeDialog("About this software"));
            }
        }

        [Fact]
        public void WindowStateArgumentsPlaceTheWindow()
        {
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            // Half the primary screen: on 1920 by 1080, w = 960 and h = 540, so the "4" case
            // expects (960, 540, 960, 540).
            int w = screen.Width / 2, h = screen.Height / 2;
            // Modes 0 and 5 keep the 1000 by 800 size, 5 at the given corner; 2, 3 and 4 fill a
            // half or quarter of the screen chosen by the two numbers.
            var cases = new[]
            {
                Tuple.Create(new[] { "normal", "0" }, new Rectangle(100, 100, 1000, 800)),
                Tuple.Create(new[] { "normal", "2", "0", "1" }, new Rectangle(0, h, screen.Width, h)),
                Tuple.Create(new[] { "normal", "3", "1", "0" }, new Rectangle(w, 0, w, screen.Height)),
                Tuple.Create(new[] { "normal", "4", "1", "1" }, new Rectangle(w, h, w, h)),
                Tuple.Create(new[] { "normal", "5", "30", "40" }, new Rectangle(30, 40, 1000, 800)),
            };
            foreach (var c in cases)
            {
                // A new window per case, with settings reset so no stored bounds interfere.
                using (var runner = new FormRunner(c.Item1))
                {
                    Assert.Equal(c.Item2, runner.ui(() => runner.form.Bounds));
                }
            }
        }

        [Fact]
        public void ManufacturingModeShowsTheReducedLayout()
        {
            using (var runner = new FormRunner("manufacturing"))
            {
                Assert.False(runner.ui(() => runner.get<MenuStrip>("msShortcuts").Visible || runner.get<GroupBox>("groupDataAnalysis").Visible
                    || runner.get<ComboBox>("comboCustomReg1").Visible || runner.get<TextBox>("tbPic0ColorMapMin").Visible));
                Assert.True(runner.ui(() => runner.get<ComboBox>("comboCustomReg0").Visible && runner.get<CheckBox>("cbPic0ColorMapAuto").Checked
                    && runner.get<CheckBox>("cbPic1ColorMapSmooth").Checked));
            }
            using (var runner = new FormRunner("normal"))
            {
                Assert.True(runner.ui(() => runner.get<MenuStrip>("msShortcuts").Visible && runner.get<GroupBox>("groupDataAnalysis").Visible
                    && runner.get<ComboBox>("comboCustomReg3").Visible));
            }
        }

        [Fact]
        public void MovedAndResizedWindowIsKeptAcrossRestarts()
        {
            var bounds = new Rectangle(50, 60, 900, 700);
            using (var runner = new FormRunner())
            {
                runner.ui(() =>
                {
                    runner.form.Bounds = bounds;
                    // Assigning Bounds from code does not end a user move, so OnResizeEnd is
                    // invoked by hand; the test expects the bounds to be stored then.
                    typeof(Form).GetMethod("OnResizeEnd", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(runner.form, new object[] { EventArgs.Empty });
                });
            }
            // false keeps the settings, so this window starts from the stored bounds.
            using (var runner = new FormRunner(false))
            {
                Assert.Equal(bounds, runner.ui(() => runner.form.Bounds));
            }
        }

        [Fact]
        public void ClosingStopsTheThreadsAndUnhooksTheApi()
        {
            var runner = new FormRunner();
            var threads = new[] { "calcStatisticsThread_", "frameRateThread_", "framesImageDataThread_", "framesRegisterDataThread_" };
            // The threads are fetched while running so they can still be checked after the form is
            // gone.
            var running = Array.ConvertAll(threads, name => runner.get<System.Threading.Thread>(name));
            Assert.All(running, thread => Assert.True(thread.IsAlive));
            // close waits for the UI thread to end; by then each of the four threads must have
            // stopped.
            runner.close();
            Assert.All(running, thread => Assert.False(thread.IsAlive));
            var field = typeof(BltTofApiExt).GetField("frameArrived", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // A null frameArrived field means no handler is left in it.
            Assert.Null(field.GetValue(runner.api));
            // With no using block here, the API is disconnected by hand.
            runner.api.disconnect();
        }
    }
}
