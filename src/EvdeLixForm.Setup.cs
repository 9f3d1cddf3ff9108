using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Blt_Tof_Api_Ext;

namespace EvdeLix
{
    /// <summary>
    /// Display data received from a voxel camera.
    /// </summary>
    public partial class EvdeLixForm : Form, WindowInterface
    {
        #region State
        /// <summary>
        /// Current frames image data
        /// </summary>
        Queue<BltTofApiFrameExt> framesImageDataQueue_ = new Queue<BltTofApiFrameExt>();
        /// <summary>
        /// Protect the frames image data queue
        /// </summary>
        Semaphore framesImageDataSemaphore_ = new Semaphore(0, int.MaxValue);

        /// <summary>
        /// Current frames register data
        /// </summary>
        Queue<BltTofApiFrameExt> framesRegisterDataQueue_ = new Queue<BltTofApiFrameExt>();
        /// <summary>
        /// Protect the frames register data queue
        /// </summary>
        Semaphore framesRegisterDataSemaphore_ = new Semaphore(0, int.MaxValue);

        /// <summary>
        /// Last time color map of picture 0 was calcuated.
        /// </summary>
        DateTime pic0ColorMapCalcTime_ = DateTime.Now;
        /// <summary>
        /// Last time color map of picture 1 was calcuated.
        /// </summary>
        DateTime pic1ColorMapCalcTime_ = DateTime.Now;
        /// <summary>
        /// Window for averaging fps calculations.
        /// </summary>
        Queue<long> drawIntervals_ = new Queue<long>(PAINT_INTERVAL_AVERAGE_WINDOW_LEN);

        /// <summary>
        /// Mouse X-coordinate of the image
        /// </summary>
        int mousePosX_ = -1;
        /// <summary>
        /// Mouse Y-coordinate of the image
        /// </summary>
        int mousePosY_ = -1;
        /// <summary>
        /// Mouse X-coordinate of last mouse click.
        /// </summary>
        int mouseUpPosX_ = -1;
        /// <summary>
        /// Mouse Y-coordinate of last mouse click.
        /// </summary>
        int mouseUpPosY_ = -1;

        /// <summary>
        /// Mouse X-coordinate of last mouse down
        /// </summary>
        int mouseDownPosX_ = -1;
        /// <summary>
        /// Mouse Y-coordinate of last mouse down.
        /// </summary>
        int mouseDownPosY_ = -1;

        /// <summary>
        /// Window size for calculating statistics.
        /// </summary>
        int statisticsWindowSize_ = 5;

        /// <summary>
        /// The top most control in the window.
        /// </summary>
        private Control topMostControl = new Control();

        /// <summary>
        /// Maximum height of the image picture box
        /// </summary>
        int maxPbHeight_ = 1;
        /// <summary>
        /// Maximum width of the image picture box
        /// </summary>
        int maxPbWidth_ = 1;

        /// <summary>
        /// Window message for each channel including register data
        /// </summary>
        string[] msgsAvgStdev_ = new string[] { "", "", "", "" };
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="windowConfig"></param>
        public EvdeLixForm(WindowConfig windowConfig)
        {
            // Check for a new version, and upgrade settings
            Assembly currAssembly = Assembly.GetExecutingAssembly();
            // A version mismatch means the settings file may belong to an earlier build. Upgrade
            // pulls the earlier stored values forward, and storing the current version stops this
            // from running again on the next start.
            if (Properties.Settings.Default.ApplicationVersion != currAssembly.GetName().Version.ToString())
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.ApplicationVersion = currAssembly.GetName().Version.ToString();
            }
            // Designer controls must exist before the window-placement handlers and the control
            // arrays below touch them.
            InitializeComponent();

            programMode_ = windowConfig.programMode;

            bltTofApiExt_ = windowConfig.bltTofApiExt;
            // From here on, frameArrived can be called by the API before the form has loaded.
            // Frames are only queued until the consumer threads start in EvdeLixForm_Load.
            bltTofApiExt_.frameArrived += new BltTofApiExt.FrameArrivedHandler(frameArrived);
            bltTofApiExt_.infoEvent += new BltTofApiExt.InfoEventHandler(infoEvent);
            bltTofApiExt_.connectionModeChangedEvent += new BltTofApiExt.ConnectionModeChangedEventHandler(connectionModeChanged);

            // Set window text to visualizer version
            this.Text += " V" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

            // Place window in the desired location
            if (windowConfig.windowState == 5)
            {
                // State 5 stores the position as the saved location, which is applied below.
                Properties.Settings.Default.mainPos = new Point(windowConfig.windowPosX, windowConfig.windowPosY);
            }
            // The saved Location and Size come first, so that states 1–4 below replace them.
            StartPosition = FormStartPosition.Manual;
            Location = Properties.Settings.Default.mainPos;
            Size = Properties.Settings.Default.mainSize;
            if (windowConfig.windowState == 1)
            {
                bttnFullscreen_Click(null, null);
            }
            else if (windowConfig.windowState == 2)
            {
                // windowPosY selects the top (0) or bottom (1) half. Any other value leaves the
                // window where it is.
                if (windowConfig.windowPosY == 0)
                {
                    bttnHalfscreen0_Click(null, null);
                }
                else if (windowConfig.windowPosY == 1)
                {
                    bttnHalfscreen1_Click(null, null);
                }
            }
            else if (windowConfig.windowState == 3)
            {
                // windowPosX selects the left (0) or right (1) half. Any other value leaves the
                // window where it is.
                if (windowConfig.windowPosX == 0)
                {
                    bttnHalfscreen2_Click(null, null);
                }
                else if (windowConfig.windowPosX == 1)
                {
                    bttnHalfscreen3_Click(null, null);
                }
            }
            else if (windowConfig.windowState == 4)
            {
                // The quarter is chosen by (X, Y) with each in {0,1}, e.g. (1,0) is upper right.
                // Other combinations do nothing.
                if (windowConfig.windowPosX == 0 && windowConfig.windowPosY == 0)
                {
                    bttnQuarterscreen0_Click(null, null);
                }
                else if (windowConfig.windowPosX == 1 && windowConfig.windowPosY == 0)
                {
                    bttnQuarterscreen1_Click(null, null);
                }
                else if (windowConfig.windowPosX == 0 && windowConfig.windowPosY == 1)
                {
                    bttnQuarterscreen2_Click(null, null);
                }
                else if (windowConfig.windowPosX == 1 && windowConfig.windowPosY == 1)
                {
                    bttnQuarterscreen3_Click(null, null);
                }
            }

            // Arrange the combo boxes for the custom registers into arrays
            comboCustomRegs_ = new ComboBox[] { comboCustomReg0, comboCustomReg1, comboCustomReg2, comboCustomReg3 };
            // The empty texts and false flags below hold one entry per custom register slot. All
            // of these arrays are indexed 0..3 in step with the control arrays.
            comboCustomRegsTexts_ = new string[] { "", "", "", "" };
            // Arrange the text boxes for the custom registers into arrays
            tbCustomRegs_ = new TextBox[] { tbCustomReg0, tbCustomReg1, tbCustomReg2, tbCustomReg3 };
            // Arrange the custom register tooltips into arrays
            tipCustomRegs_ = new ToolTip[] { new ToolTip(), new ToolTip(), new ToolTip(), new ToolTip() };
            // Arrange the get check boxes for custom registers
            cbGetCustomRegs_ = new CheckBox[] { cbCustomRegGet0, cbCustomRegGet1, cbCustomRegGet2, cbCustomRegGet3 };
            cbCustomRegsChecked_ = new bool[] { false, false, false, false };
            // Arrangew the custom register checkboxes into arrays
            cbCustomRegs_ = new CheckBox[] { cbCustomRegHex0, cbCustomRegHex1, cbCustomRegHex2, cbCustomRegHex3 };
            // Arrange the buttons for the custom registers by type
            bttnSetCustomRegs_ = new Button[] { bttnCustomRegSet0, bttnCustomRegSet1, bttnCustomRegSet2, bttnCustomRegSet3 };
            bttnGetCustomRegs_ = new Button[] { bttnCustomRegGet0, bttnCustomRegGet1, bttnCustomRegGet2, bttnCustomRegGet3 };

            // Order the tab key 
            int tabOrder = 1;
            // The tab order runs top-down through picture 0, picture 1, exposure, frame rate, then
            // each custom register row in turn, and ends on the logo.
            numPic0Channel.TabIndex = tabOrder++;
            cbPic0Mirror.TabIndex = tabOrder++;
            tbPic0ColorMapMin.TabIndex = tabOrder++;
            tbPic0ColorMapMax.TabIndex = tabOrder++;
            numPic1Channel.TabIndex = tabOrder++;
            cbPic1Mirror.TabIndex = tabOrder++;
            tbPic1ColorMapMin.TabIndex = tabOrder++;
            tbPic1ColorMapMax.TabIndex = tabOrder++;
            cbAec.TabIndex = tabOrder++;
            tbIntegrationTime.TabIndex = tabOrder++;
            bttnTintSet.TabIndex = tabOrder++;
            bttnTintGet.TabIndex = tabOrder++;
            tbFrameRate.TabIndex = tabOrder++;
            bttnFrameRateSet.TabIndex = tabOrder++;
            bttnFrameRateGet.TabIndex = tabOrder++;
            comboCustomReg0.TabIndex = tabOrder++;
            tbCustomReg0.TabIndex = tabOrder++;
            cbCustomRegHex0.TabIndex = tabOrder++;
            bttnCustomRegSet0.TabIndex = tabOrder++;
            bttnCustomRegGet0.TabIndex = tabOrder++;
            comboCustomReg1.TabIndex = tabOrder++;
            tbCustomReg1.TabIndex = tabOrder++;
            cbCustomRegHex1.TabIndex = tabOrder++;
            bttnCustomRegSet1.TabIndex = tabOrder++;
            bttnCustomRegGet1.TabIndex = tabOrder++;
            comboCustomReg2.TabIndex = tabOrder++;
            tbCustomReg2.TabIndex = tabOrder++;
            cbCustomRegHex2.TabIndex = tabOrder++;
            bttnCustomRegSet2.TabIndex = tabOrder++;
            bttnCustomRegGet2.TabIndex = tabOrder++;
            comboCustomReg3.TabIndex = tabOrder++;
            tbCustomReg3.TabIndex = tabOrder++;
            cbCustomRegHex3.TabIndex = tabOrder++;
            bttnCustomRegSet3.TabIndex = tabOrder++;
            bttnCustomRegGet3.TabIndex = tabOrder++;
            pbLogo.TabIndex = tabOrder++;
        }

        /// <summary>
        /// Delegate for infoEvent. Sets display window state depending on eventId.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="msg"></param>
        void infoEvent(EventId eventId, string msg)
        {
            if (eventId == EventId.ControlInterfacErrorDetected)
            {
                // Only control-interface errors change the window state here. Other event ids are
                // ignored. The API may report from a thread of its own.
                this.Invoke((MethodInvoker)signalControlInterfaceBad);
            }
        }

        /// <summary>
        /// Load the GUI window with settings that persist through different runs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EvdeLixForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Get channels and colormap last used
                numPic0Channel.Value = Properties.Settings.Default.pic0Channel;
                // Setting Value raises no event if it already equals the stored value, so the
                // handler is called directly to make sure the channel setup runs.
                numPic0Channel_ValueChanged(null, null);
                numPic1Channel.Value = Properties.Settings.Default.pic1Channel;
                numPic1Channel_ValueChanged(null, null);
                cbPic0Mirror.Checked = Properties.Settings.Default.pic0Mirror;
                cbPic1Mirror.Checked = Properties.Settings.Default.pic1Mirror;

                // Setup registers withou getting them.
                connectionModeChanged();

                // Display the default custom register values.
                comboCustomReg0.Text = Properties.Settings.Default.customRegAddr0;
                comboCustomReg1.Text = Properties.Settings.Default.customRegAddr1;
                comboCustomReg2.Text = Properties.Settings.Default.customRegAddr2;
                comboCustomReg3.Text = Properties.Settings.Default.customRegAddr3;

                // Calculate statistics 
                calcStatisticsThread_ = new Thread(new ThreadStart(calcStatisticsRunFunction));
                // The worker threads start only after the controls are initialised, because they
                // read and update them.
                calcStatisticsThread_.Start();

                // Start the FPS thread
                frameRateThread_ = new Thread(new ThreadStart(frameRateRunFunction));
                frameRateThread_.Start();

                // Get last setting
                txtStatsFrameCount.Text = Properties.Settings.Default.statsWindowWidth;

                // Setup program mode.
                setProgramMode(programMode_);

                // Display received frames
                framesImageDataThread_ = new Thread(new ThreadStart(framesImageDataRunFunction));
                // The image consumer starts after setProgramMode has set the colour-map state, so
                // the first drawn frame uses the final settings.
                framesImageDataThread_.Start();

                // Show received register data
                framesRegisterDataThread_ = new Thread(new ThreadStart(framesRegisterDataRunFunction));
                framesRegisterDataThread_.Start();
            }
            catch (Exception ex)
            {
                // Any failure during load is shown to the user and not rethrown. The form stays
                // open, possibly with some threads not started.
                MessageBox.Show("Exception: " + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace,
                    "Unable to load Visualizer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Setup based on the program mode selected.
        /// </summary>
        /// <param name="programMode">program mode</param>
        public void setProgramMode(ProgramMode programMode)
        {
            // Manufacturing only mode
            if (programMode == ProgramMode.ModeManufacturing)
            {
                // Manufacturing mode keeps only custom register row 0 and forces automatic,
                // smoothed colour scaling, then hides those controls.
                msShortcuts.Visible = false;
                groupDataAnalysis.Visible = false;
                // Hide custom registers
                comboCustomReg1.Visible = false;
                cbCustomRegGet1.Visible = false;
                tbCustomReg1.Visible = false;
                bttnCustomRegGet1.Visible = false;
                bttnCustomRegSet1.Visible = false;
                cbCustomRegHex1.Visible = false;
                comboCustomReg2.Visible = false;
                cbCustomRegGet2.Visible = false;
                tbCustomReg2.Visible = false;
                bttnCustomRegGet2.Visible = false;
                bttnCustomRegSet2.Visible = false;
                cbCustomRegHex2.Visible = false;
                comboCustomReg3.Visible = false;
                cbCustomRegGet3.Visible = false;
                tbCustomReg3.Visible = false;
                bttnCustomRegGet3.Visible = false;
                bttnCustomRegSet3.Visible = false;
                cbCustomRegHex3.Visible = false;
                // Move register box close to the bottom of the form (below custom reg)
                groupRegistersExt.Height = comboCustomReg0.Bottom + 15;
                // Constantly update data_analysis
                cbPic0ColorMapSmooth.Checked = true;
                // The CheckedChanged handlers are called directly so their effects apply even if
                // the box was already checked and no event fires.
                cbPic0ColorMapSmooth_CheckedChanged(null, null);
                cbPic0ColorMapAuto.Checked = true;
                cbPic0ColorMapAuto_CheckedChanged(null, null);
                cbPic1ColorMapSmooth.Checked = true;
                cbPic1ColorMapSmooth_CheckedChanged(null, null);
                cbPic1ColorMapAuto.Checked = true;
                cbPic1ColorMapAuto_CheckedChanged(null, null);
                // Hide less used controls
                lbColorMapMin.Visible = false;
                tbPic0ColorMapMin.Visible = false;
                tbPic1ColorMapMin.Visible = false;
                lbColorMapMax.Visible = false;
                tbPic0ColorMapMax.Visible = false;
                tbPic1ColorMapMax.Visible = false;
                lbColorMapAutoSmooth.Visible = false;
                cbPic0ColorMapAuto.Visible = false;
                cbPic0ColorMapSmooth.Visible = false;
                cbPic1ColorMapAuto.Visible = false;
                cbPic1ColorMapSmooth.Visible = false;
            }
            // Voxel application user
            if (programMode != ProgramMode.ModeManufacturing)
            {
                msShortcuts.Visible = true;
                groupDataAnalysis.Visible = true;
                // Bring back custom registers
                comboCustomReg1.Visible = true;
                cbCustomRegGet1.Visible = true;
                tbCustomReg1.Visible = true;
                bttnCustomRegGet1.Visible = true;
                bttnCustomRegSet1.Visible = true;
                cbCustomRegHex1.Visible = true;
                comboCustomReg2.Visible = true;
                cbCustomRegGet2.Visible = true;
                tbCustomReg2.Visible = true;
                bttnCustomRegGet2.Visible = true;
                bttnCustomRegSet2.Visible = true;
                cbCustomRegHex2.Visible = true;
                comboCustomReg3.Visible = true;
                cbCustomRegGet3.Visible = true;
                tbCustomReg3.Visible = true;
                bttnCustomRegGet3.Visible = true;
                bttnCustomRegSet3.Visible = true;
                cbCustomRegHex3.Visible = true;
                // Other modes grow the register group back to fit all four custom register rows.
                groupRegistersExt.Height = comboCustomReg3.Bottom + 15;
                // Set color map state
                if (Properties.Settings.Default.pic0ColorMapSmooth)
                {
                    cbPic0ColorMapSmooth.Checked = true;
                    cbPic0ColorMapSmooth_CheckedChanged(null, null);
                }
                // Get the last color map min max, or reset to zero
                if (Properties.Settings.Default.pic0ColorMapAuto)
                {
                    cbPic0ColorMapAuto.Checked = true;
                    cbPic0ColorMapAuto_CheckedChanged(null, null);
                }
                else
                {
                    tbPic0ColorMapMin.Text = Properties.Settings.Default.pic0ColorMapMin;
                    tbPic0ColorMapMax.Text = Properties.Settings.Default.pic0ColorMapMax;
                    // The TextChanged handlers are attached only after the saved text is loaded.
                    // Each call to setProgramMode in this mode adds another subscription.
                    tbPic0ColorMapMin.TextChanged += new EventHandler(tbPic0ColorMap_TextChanged);
                    tbPic0ColorMapMax.TextChanged += new EventHandler(tbPic0ColorMap_TextChanged);
                    // The handler is called once directly so the loaded min/max values take effect
                    // without waiting for an edit.
                    tbPic0ColorMap_TextChanged(null, null);
                }
                // Set color map state
                if (Properties.Settings.Default.pic1ColorMapSmooth)
                {
                    cbPic1ColorMapSmooth.Checked = true;
                    cbPic1ColorMapSmooth_CheckedChanged(null, null);
                }
                // Get the last color map min max, or reset to zero
                if (Properties.Settings.Default.pic1ColorMapAuto)
                {
                    cbPic1ColorMapAuto.Checked = true;
                    cbPic1ColorMapAuto_CheckedChanged(null, null);
                }
                else
                {
                    tbPic1ColorMapMin.Text = Properties.Settings.Default.pic1ColorMapMin;
                    tbPic1ColorMapMax.Text = Properties.Settings.Default.pic1ColorMapMax;
                    tbPic1ColorMapMin.TextChanged += new EventHandler(tbPic1ColorMap_TextChanged);
                    tbPic1ColorMapMax.TextChanged += new EventHandler(tbPic1ColorMap_TextChanged);
                    tbPic1ColorMap_TextChanged(null, null);
                }
                // Bring backless used controls
                lbColorMapMin.Visible = true;
                tbPic0ColorMapMin.Visible = true;
                tbPic1ColorMapMin.Visible = true;
                lbColorMapMax.Visible = true;
                tbPic0ColorMapMax.Visible = true;
                tbPic1ColorMapMax.Visible = true;
                lbColorMapAutoSmooth.Visible = true;
                cbPic0ColorMapAuto.Visible = true;
                cbPic0ColorMapSmooth.Visible = true;
                cbPic1ColorMapAuto.Visible = true;
                cbPic1ColorMapSmooth.Visible = true;
            }

            // Arrange groups from the bottom
            int topOffset = this.Size.Height;
            // Data header group
            topOffset = groupDataHeader.Top = topOffset - 45 - groupDataHeader.Height;
            // Custom reg group
            if (groupRegistersExt.Visible)
            {
                // A hidden register group is skipped, so the display group moves down into its
                // space.
                topOffset = groupRegistersExt.Top = topOffset - 5 - groupRegistersExt.Height;
            }
            topOffset = groupDisplay.Top = topOffset - 5 - groupDisplay.Height;
            // Registers and Logo at the same level
            groupRegisters.Top = groupDisplay.Top;
            pbLogo.Top = groupDisplay.Top;
            // The topmost of the bottom controls, for image placement
            topMostControl = groupDisplay;

            // Data analysis group
            if (groupDataAnalysis.Visible)
            {
                topOffset = groupDataAnalysis.Top = topOffset - 5 - groupDataAnalysis.Height;
                // topMostControl marks where the controls begin, so the image area can fill the
                // space above it.
                topMostControl = groupDataAnalysis;
            }

            // Place the control width in the window
            EvdeLixForm_Resize(null, null);

            // The mode is stored last, after the layout for the new mode is in place.
            programMode_ = programMode;
        }
        #endregion

        #region Window 
        /// <summary>
        /// Set the window to fullscreen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnFullscreen_Click(object sender, EventArgs e)
        {
            // Only the maximise state is set; size and position are left to Windows.
            WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Set the window to the upper left corner of the scren and width half of the total desktop.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnHalfscreen0_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            // The primary screen's full bounds are used, taskbar included. Halves use integer
            // division, e.g. 1080 / 2 = 540 for both height and top.
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width;
            Top = 0;
            Left = 0;
        }

        /// <summary>
        /// Set the window to the lower left corner of the scren and width half of the total desktop.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnHalfscreen1_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width;
            // The lower half starts at the same integer midpoint used for the upper half's height,
            // so the two halves meet without overlap.
            Top = displayScreen.Bounds.Height / 2;
            Left = 0;
        }

        /// <summary>
        /// Set the window to the left hand side of the screen, full height and half the width.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnHalfscreen2_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height;
            Width = displayScreen.Bounds.Width / 2;
            Top = 0;
            Left = 0;
        }

        /// <summary>
        /// Set the window to the right hand side of the screen, full height and half the width.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnHalfscreen3_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height;
            Width = displayScreen.Bounds.Width / 2;
            Top = 0;
            // On an odd width, e.g. 1365, both halves are 682 wide and start at 0 and 682, leaving
            // the last pixel column unused.
            Left = displayScreen.Bounds.Width / 2;
        }

        /// <summary>
        /// Set the window to the upper left corner of the screen, half size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnQuarterscreen0_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width / 2;
            Top = 0;
            Left = 0;
        }

        /// <summary>
        /// Set the window to the upper right corner of the screen, half size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnQuarterscreen1_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width / 2;
            Top = 0;
            Left = displayScreen.Bounds.Width / 2;
        }

        /// <summary>
        /// Set the window to the lower left corner of the screen, half size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnQuarterscreen2_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width / 2;
            Top = displayScreen.Bounds.Height / 2;
            Left = 0;
        }

        /// <summary>
        /// Set the window to the lower right corner of the screen, half size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bttnQuarterscreen3_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Screen displayScreen = Screen.PrimaryScreen;
            Height = displayScreen.Bounds.Height / 2;
            Width = displayScreen.Bounds.Width / 2;
            Top = displayScreen.Bounds.Height / 2;
            Left = displayScreen.Bounds.Width / 2;
        }
        #endregion

        /// <summary>
        /// Delegate called  when a new frame was fully received and parsed.
        /// </summary>
        private void frameArrived( BltTofApiFrameExt frameToClone )
        {
            // Clone the frame and copy in the latest version.
            if( frameToClone.channelExts != null )
            {
                BltTofApiFrameExt newFrame;
                try
                {
                    // The frame is copied before queuing because the display thread uses it later,
                    // after this callback has returned.
                    newFrame = new BltTofApiFrameExt( frameToClone );
                }
                catch(System.OutOfMemoryException)
                {
                    // On an allocation failure the frame is skipped without counting it as
                    // dropped. The register part of the same frame is skipped too, because this
                    // returns from the whole method.
                    return;
                }
                lock (framesImageDataQueue_)
                {
                    // Caps the image backlog at 10 frames. When drawing falls behind, new frames
                    // are dropped and counted instead of queued, so memory stays bounded and the
                    // display shows recent data rather than an ever-growing delay.
                    if (framesImageDataQueue_.Count < 10)
                    {
                        framesImageDataQueue_.Enqueue(newFrame);
                        // The semaphore count mirrors the queue length: one Release per Enqueue,
                        // so a consumer that waits on the semaphore always finds at least one
                        // frame to dequeue. Release and Enqueue stay inside the same lock so the
                        // two cannot drift apart.
                        framesImageDataSemaphore_.Release(1);
                    }
                    else
                    {
                        framesNotDrawnCounter_++;
                    }
                }
            }

            // Add Register data
            if( frameToClone.registers != null )
            {
                BltTofApiFrameExt newFrameRegister;
                try
                {
                    // The register queue gets its own full copy, so the image and register
                    // consumers never share a frame object.
                    newFrameRegister = new BltTofApiFrameExt(frameToClone);
                }
                catch (System.OutOfMemoryException)
                {
                    // Allocation failure here drops only the register copy; the image copy, if
                    // any, has already been queued.
                    return;
                }
                lock (framesRegisterDataQueue_)
                {
                    // Unlike the image queue, the register queue has no cap. Every register frame
                    // is kept until the register thread consumes it.
                    framesRegisterDataQueue_.Enqueue(newFrameRegister);
                    // One Release per Enqueue keeps the semaphore count equal to the number of
                    // queued register frames.
                    framesRegisterDataSemaphore_.Release();
                }
            }
        }
    }
}
