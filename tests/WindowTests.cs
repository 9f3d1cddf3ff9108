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
                var helps = new[,]
                {
                    { "bttnHelpAnalysis", "Data analysis" }, { "bttnHelpDisplay", "Display" },
                    { "bttnHelpDataInterface", "Data interface information" }, { "bttnHelpTint", "Integration time and frame rate" },
                    { "bttnHelpCustomRegs", "Custom register reading/writing" }
                };
                for (int i = 0; i < helps.GetLength(0); ++i)
                {
                    string button = helps[i, 0];
                    runner.begin(() => runner.get<Button>(button).PerformClick());
                    Assert.NotEmpty(runner.closeDialog(helps[i, 1]));
                }
                runner.beginCall("showAbout_Click", null, EventArgs.Empty);
                Assert.Contains("Velbeza ToF Visualizer V1.0.0", runner.closeDialog("About this software"));
            }
        }
    }
}
