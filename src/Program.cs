using System;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;

namespace EvdeLix
{
    static class Program
    {
        /// <summary>
        /// Starts the visualizer on the simulated camera.
        /// Arguments, all optional: program mode (normal or manufacturing), window state (0..5), X, Y.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            WindowConfig windowConfig;
            try
            {
                windowConfig = createWindowConfig(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("Usage: EvdeLix.exe [normal|manufacturing] [window state 0..5] [X] [Y]");
                return 1;
            }
            Application.EnableVisualStyles();
            Application.Run(new EvdeLixForm(windowConfig));
            windowConfig.bltTofApiExt.disconnect();
            return 0;
        }

        /// <summary>
        /// Creates the API, connects it to the simulated camera and fills the window configuration
        /// from the arguments.
        /// </summary>
        internal static WindowConfig createWindowConfig(string[] args)
        {
            WindowConfig windowConfig = new WindowConfig();
            if (args.Length > 0)
            {
                windowConfig.programMode = (ProgramMode)Enum.Parse(typeof(ProgramMode), "Mode" + args[0], true);
            }
            windowConfig.windowState = args.Length > 1 ? int.Parse(args[1]) : 0;
            windowConfig.windowPosX = args.Length > 2 ? int.Parse(args[2]) : 0;
            windowConfig.windowPosY = args.Length > 3 ? int.Parse(args[3]) : 0;
            windowConfig.bltTofApiExt = new BltTofApiExt();
            windowConfig.bltTofApiExt.connect(new SimulatedCamera());
            return windowConfig;
        }
    }
}
