using System.ComponentModel;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace EvdeLix
{
    public partial class EvdeLixForm : Form, Blt_Tof_Api_Ext.WindowInterface
    {
        /**
         * @brief automatic shutdown threshold 1
         */
        const int LED_TEMP_THRESH_1 = 70;

        /**
         * @brief automatic shutdown threshold 2
         */
        const int LED_TEMP_THRESH_2 = 90;



        //
        // BEGIN CUSTOM REGISTERS
        //
        const int CUSTOM_REGS_COUNT = 4; // number of custom registers

        // put your custom registers here!
        private ComboBox[] comboCustomRegs_;
        /// <summary>
        /// Like the other custom register arrays, this one is declared without an initializer and
        /// stays null until it is allocated. Reading an element before then throws a
        /// NullReferenceException.
        /// </summary>
        private string[] comboCustomRegsTexts_;
        private TextBox[] tbCustomRegs_;
        private ToolTip[] tipCustomRegs_;
        private CheckBox[] cbCustomRegs_;
        /// <summary>
        /// Holds plain bool values beside the checkbox array rather than control references.
        /// </summary>
        private bool[] cbCustomRegsChecked_;
        private Button[] bttnSetCustomRegs_;
        private Button[] bttnGetCustomRegs_;
        private CheckBox[] cbGetCustomRegs_;

        //
        // END CUSTOM REGISTERS
        //

        //
        // BEGIN TOF CONTROLLER API
        //
        // now compiled into a dll
        //

        Blt_Tof_Api_Ext.BltTofApiExt bltTofApiExt_ = null;
        /// <summary>
        /// Hands out the field itself, not a new instance. The field starts as null, so callers
        /// receive null until the form assigns an instance.
        /// </summary>
        public Blt_Tof_Api_Ext.BltTofApiExt DefaultBltTofApiExt()
        {
            return bltTofApiExt_;
        }

        //
        // END TOF CONTROLLER API
        //



        #region Member Data

        /**
         * @brief current program mode, PROGRAM_MODE_CAPTURE or PROGRAM_MODE_FOCUS
         */
        Blt_Tof_Api_Ext.ProgramMode programMode_;

        /**
         * @brief if image not drawn at timer 0, count that not drawn and hope that drawn before second timer and not count. if second timer and 0 not drawn, set framesNotDrawnCounter_ += 2.
         *        only counted if programMode_ == PROGRAM_MODE_CAPTURE
         */
        int framesNotDrawnCounter_ = 0;

        /**
         * @brief poll thread for receiving frame image data
         */
        Thread framesImageDataThread_ = null;

        /**
         * @brief poll thread for receiving frame register data
         */
        Thread framesRegisterDataThread_ = null;

        /**
         * @brief channel for picture0 0=amplitude, 1=x, 2=y, 3=z
         */
        int pic0Channel_ = 0;

        /**
         * @brief channel for picture1 0=amplitude, 1=x, 2=y, 3=z
         */
        int pic1Channel_ = 1;

        /**
         * @brief mirror picture 0
         */
        bool pic0Mirror_ = false;

        /**
         * @brief mirror picture 1
         */
        bool pic1Mirror_ = false;

        /**
         * @brief use auto color mapping for picture 0
         */
        bool pic0ColorMapAuto_ = true;

        /**
         * @brief use smooth color mapping for picture 0
         */
        bool pic0ColorMapSmooth_ = false;

        /**
         * @brief minimum value for color mapping of picture 0
         */
        double pic0ColorMapMin_ = 0.0;

        /**
         * @brief maximum value for color mapping of picture 0
         */
        double pic0ColorMapMax_ = 65535.0;

        /**
         * @brief use auto color mapping for picture 1
         */
        bool pic1ColorMapAuto_ = false;

        /**
         * @brief use smooth color mapping for picture 1
         */
        bool pic1ColorMapSmooth_ = false;

        /**
         * @brief minimum value for color mapping of picture 1
         */
        double pic1ColorMapMin_ = 0.0;

        /**
         * @brief maximum value for color mapping of picture 1
         */
        double pic1ColorMapMax_ = 65535.0;

        /**
         * @brief >0 if images should be saved (0=off/pause, 1=single, 2=series, -1=stopping)
         */
        int savePng_ = 0;

        /**
         * @brief >0 if images should be saved (0=off/pause, 1=single, 2=series, -1=stopping)
         */
        int saveJpeg_ = 0;

        /**
         * @brief if true, use special mouse mode when moving the mouse in FOCUS mode and left mouse button is pressed
         */
        bool mouseDragging_ = false;

        /**
         * @brief background thread for saving images and statistics
         */
        Thread calcStatisticsThread_ = null;

        /**
         * @brief frame rate thread
         */
        Thread frameRateThread_ = null;

        /**
         * @brief temperatureExceeded_ is true if at least one thread signalled an expired temperature
         */
        bool temperatureExceeded_ = false;



        #endregion

        #region Controls

        /// <summary>
        /// Stays null unless a component needing a container is created with it. Dispose checks for
        /// that case.
        /// </summary>
        private IContainer components = null;
        private PictureBox pbImagePic0;
        private PictureBox pbImagePic1;
        private Label label1;
        private TextBox tbIntegrationTime;
        private Button bttnTintSet;
        private Button bttnTintGet;
        private GroupBox groupRegisters;
        /// <summary>
        /// Fully qualified because System.Threading is also imported and declares its own Timer, so
        /// the bare name would be ambiguous and not compile. This Windows Forms timer raises Tick
        /// on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer timerBlinkControlInterface;
        private Label label4;
        private Button bttnFrameRateGet;
        private TextBox tbFrameRate;
        private Button bttnFrameRateSet;
        /// <summary>
        /// The custom register controls come in four sets with suffixes 0 to 3, matching
        /// CUSTOM_REGS_COUNT. Changing that constant needs a matching change to the sets declared
        /// here.
        /// </summary>
        private Button bttnCustomRegGet0;
        private TextBox tbCustomReg0;
        private Button bttnCustomRegSet0;
        private Label lblFrameCounter;
        private GroupBox groupDataAnalysis;
        private TextBox txtStatsFrameCount;
        private Label lbFrameRateReceived;
        private Label label16;
        private Label label12;
        private Label label15;
        private Label label13;
        private Label lbFramerateDrawnCaption;
        private Label lbFrameRateDrawn;
        private Label lbTempMain;
        private Label lbTempLed;
        private ComboBox comboCustomReg0;
        private NumericUpDown numPic1Channel;
        private NumericUpDown numPic0Channel;
        private Label label23;
        private GroupBox groupDataHeader;
        private ComboBox comboCustomReg3;
        private Button bttnCustomRegGet3;
        private TextBox tbCustomReg3;
        private Button bttnCustomRegSet3;
        private ComboBox comboCustomReg2;
        private Button bttnCustomRegGet2;
        private TextBox tbCustomReg2;
        private Button bttnCustomRegSet2;
        private ComboBox comboCustomReg1;
        private Button bttnCustomRegGet1;
        private TextBox tbCustomReg1;
        private Button bttnCustomRegSet1;
        private Label label2;
        private Label lbFrameRateProduced;
        private Label lbStatsAverage;
        private Label lbMouseClickValue;
        private Label lbMouseClickPos;
        private Label lbMouseHoverPos;
        private Label lbMouseHoverValue;
        private Label lbChannelNames;
        private Label lbStatsStdDev;
        private Label label6;
        private Label label5;
        private Label label7;
        private Label label10;
        private Label lbClickSelectionPos;
        private Button bttnHelpTint;
        private Button bttnHelpCustomRegs;
        private MenuStrip msShortcuts;
        private ToolStripMenuItem tsmiShortcuts;
        private ToolStripMenuItem itemReset;
        private ToolStripMenuItem itemSaveRegMap;
        /// <summary>
        /// One hex checkbox per custom register, suffixes 0 to 3 as for the other custom register
        /// controls.
        /// </summary>
        private CheckBox cbCustomRegHex0;
        private CheckBox cbCustomRegHex3;
        private CheckBox cbCustomRegHex2;
        private CheckBox cbCustomRegHex1;
        private Label label8;
        private Button bttnHelpDataInterface;
        private Button bttnHelpAnalysis;
        private Label label17;
        private GroupBox groupDisplay;
        private CheckBox cbPic1Mirror;
        private CheckBox cbPic0Mirror;
        private Button bttnHelpDisplay;
        private Label label21;
        private Label label18;
        private GroupBox groupRegistersExt;
        private PictureBox pbLogo;
        private TextBox tbPic1ColorMapMax;
        private TextBox tbPic1ColorMapMin;
        private TextBox tbPic0ColorMapMax;
        private TextBox tbPic0ColorMapMin;
        private Label lbColorMapMax;
        private Label lbColorMapMin;
        private Label label20;
        private Button bttnAECGet;
        private CheckBox cbAec;
        private ToolStripMenuItem itemSensorInfo;
        private Label lbPic0Name;
        private Label lbPic1Name;
        private Label label24;
        /// <summary>
        /// One get checkbox per custom register, suffixes 0 to 3 as for the other custom register
        /// controls.
        /// </summary>
        private CheckBox cbCustomRegGet3;
        private CheckBox cbCustomRegGet2;
        private CheckBox cbCustomRegGet1;
        private CheckBox cbCustomRegGet0;
        private CheckBox cbHdr;
        private ToolStripMenuItem itemSetOffset;
        private CheckBox cbPic1ColorMapAuto;
        private CheckBox cbPic0ColorMapAuto;
        private Label lbColorMapAutoSmooth;
        private CheckBox cbPic1ColorMapSmooth;
        private CheckBox cbPic0ColorMapSmooth;
        private ToolStripMenuItem tsmiImage;
        private ToolStripMenuItem itemSavePng;
        private ToolStripMenuItem itemRestoreRegMap;
        private ToolStripMenuItem itemSetFrameMode;
        private ToolStripMenuItem itemSetDistAmp;
        private ToolStripMenuItem itemSetDistAmpFlags;
        private ToolStripMenuItem itemSetXYZ;
        private ToolStripMenuItem itemSetXYZAmp;
        private ToolStripMenuItem itemSetDistAmpColor;
        private ToolStripMenuItem itemSetXYZAmpFlags;
        private ToolStripMenuItem itemSetCurrentConfig;
        private ToolStripMenuItem itemsave100PNGs;
        private ToolStripMenuItem itemSaveJpeg;

        #endregion

        /**
         * @brief Clean up any resources
         *
         * @param[in] disposing - true if managed resources should be disposed, otherwise false
         */
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose call passes true. On the finalizer path other managed
            // objects may already be finalized, so the container is left alone. A null container
            // means nothing was ever added to it.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }

            // Runs on both paths so the base form still releases its own window handle and child
            // controls.
            base.Dispose(disposing);
        }
    }
}
