/*
 * Starts a window with default settings and checks that both pictures get images, the title begins
 * with the suite name and version, the pictures show Distance and Amplitude, and the first custom
 * register list offers MAXD_STATE.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EvdeLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartDrawsTheCameraFramesIntoBothPictures()
        {
            using (var runner = new FormRunner())
            {
                runner.waitForImages();
                Assert.StartsWith("Visualizer - Velbeza ToF Suite V1.0.0", runner.ui(() => runner.form.Text));
                Assert.Equal("Distance", runner.text("lbPic0Name"));
                Assert.Equal("Amplitude", runner.text("lbPic1Name"));
                Assert.Contains("MAXD_STATE", runner.ui(() => runner.get<ComboBox>("comboCustomReg0").Items.Cast<string>().ToList()));
            }
        }
    }
}
