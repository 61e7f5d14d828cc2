/*
 * A wizard page that finds out which device generation is attached, lets the user pick and flash
 * firmware, and reports progress and the outcome. Activate sets hiPro2 and subscribes to the
 * upgrade event of the matching selector control. When that event fires, the handler sets the
 * Updating state and runs the flashing on a BackgroundWorker: the HiPro2 path uses an FTDI port
 * and an STM32 bootloader, and the HiPro1 path uses Hipro_upd. The worker posts a completion
 * method back to the UI thread, which sets updateState and calls UpdateGUIStatus. The wizard
 * button properties read updateState and ValidFirmware.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using HINet4;
using System.ComponentModel;
using hipro2_update;
using hipro_update;

namespace HiPro2Configuration
{
    /// <summary>
    /// A wizard page whose button properties are driven by updateState and by the firmware check on
    /// the selector control for the current device generation.
    /// </summary>
    public class FwUpgradeStatusForm : WizardBase, IGnoWizardPage
    {
        #region Members
        /// <summary>
        /// The page's lifecycle. Update_error shows the selector again so the user can retry.
        /// </summary>
        private enum UpdateState
        {
            Idle,
            Updating,
            Update_Succesful,
            Update_error
        };

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label headingLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBarUpgrade;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Selector for HiPro2 firmware. Its StartFirmwareUpgrade event starts the FTDI/bootloader
        /// path.
        /// </summary>
        private HiProFirmwareSelect hiProFirmwareSelect;
        /// <summary>
        /// Created anew for each HiPro1 upgrade attempt in
        /// hiProLegacyFirmwareSelect_StartFirmwareUpgrade.
        /// </summary>
        private Hipro_upd hiproLegacyUpdate = null;
        /// <summary>
        /// Created anew for each HiPro2 attempt. It is closed in FirmwareUpgradeCompleted.
        /// </summary>
        private FTDI_control FTDI_port = null;
        private STM32_bootloader bootloader = null;
        /// <summary>
        /// Read by every wizard button property and by UpdateGUIStatus, so each change must be
        /// followed by UpdateGUIStatus for the wizard to see it.
        /// </summary>
        private UpdateState updateState = UpdateState.Idle;
        private HiProLegacyFirmwareSelect hiProLegacyFirmwareSelect;

        /// <summary>
        /// Recomputed on every Activate. It picks the selector, the progress range, which handler
        /// Deactivate removes, and which firmware check ValidFirmware uses.
        /// </summary>
        private bool hiPro2 = false;   // true=HiPro2, false=HiPro1
        /// <summary>
        /// True means failure. This is the same polarity as the status argument of both completion
        /// methods. It is written on the worker thread.
        /// </summary>
        private bool fwDownloadFailed = true;
        /// <summary>
        /// Signature of the completion methods, so the worker can post them to the UI thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void UpgradeComplete(bool status);
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Consturctor
        /// </summary>
        public FwUpgradeStatusForm()
        {
            InitializeComponent();

            Visible = false;

            //Form presentation attributes
            this.Text = StringResources.strFirmwareUpgradeHeading;
            // Keeps both selector controls horizontally centred whenever the page is resized.
            this.SizeChanged += new EventHandler(FwUpgradeStatusForm_SizeChanged);
        }

        void FwUpgradeStatusForm_SizeChanged(object sender, EventArgs e)
        {
            // For example, a page width of 600 and a selector width of 400 give Left = 300 - 200 =
            // 100.
            hiProFirmwareSelect.Left = (this.Width / 2) - (hiProFirmwareSelect.Width / 2);
            hiProLegacyFirmwareSelect.Left = (this.Width / 2) - (hiProLegacyFirmwareSelect.Width / 2);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// If this form gets activate, then check does HiPro have correct firmware
        /// </summary>
        public override void Activate()
        {
            // Resets the state so a result from an earlier visit does not carry over into the
            // heading or the buttons.
            updateState = UpdateState.Idle;

            // Needs the window handle because the detection may log in to the driver when several
            // devices are present.
            hiPro2 = IsHiPro2(this.Handle);

            // Are we upgrading HiPro2 or HiPro1 firmware?
            if (hiPro2)
            {
                // Each Activate adds one subscription and Deactivate removes it, so the two calls
                // must alternate. Otherwise one selector event would start the upgrade more than
                // once.
                hiProFirmwareSelect.StartFirmwareUpgrade += new HiProFirmwareSelect.FirmwareUpgradeHandler(hiProFirmwareSelect_StartFirmwareUpgrade);
                hiProFirmwareSelect.Init();
                hiProFirmwareSelect.Visible = true;
                hiProLegacyFirmwareSelect.Visible = false;
                progressBarUpgrade.Maximum = 100;  // HiPro2 progress is represented with 0-100
                progressBarUpgrade.Minimum = 0;
            }
            else
            {
                hiProLegacyFirmwareSelect.StartFirmwareUpgrade += new HiProLegacyFirmwareSelect.FirmwareLegacyUpgradeHandler(hiProLegacyFirmwareSelect_StartFirmwareUpgrade);
                hiProLegacyFirmwareSelect.Init();
                hiProLegacyFirmwareSelect.Visible = true;
                hiProFirmwareSelect.Visible = false;
                // Hipro_upd progress values outside 148–510 are ignored by
                // Update_progressBar_event_legacy. On error the bar is reset to 148, the minimum
                // of this range.
                progressBarUpgrade.Maximum = 510;   // HiPro1 progress is represented with 148-510
                progressBarUpgrade.Minimum = 148;
            }
            UpdateGUIStatus();
        }

        /// <summary>
        /// Tells whether the device in the system is a HiPro2 (true) or a HiPro1 (false).
        /// </summary>
        internal static bool IsHiPro2(IntPtr handle)
        {
            List<String> returnValue = null;
            bool hiPro2 = false;

            // The number of entries returned decides the method. With one entry the string is
            // compared, with several the driver is asked, and with none the result is HiPro1.
            returnValue = USB.GetManufacturer();

            // Are we upgrading HiPro2 or HiPro1?
            if (returnValue.Count == 1)
            {   // There is only one HiPro device in the system
                // Exact, case-sensitive comparison with the literal "Oto". Any other single entry
                // counts as HiPro1.
                if (returnValue[0] == "Oto")
                    hiPro2 = true;
                else
                    hiPro2 = false;
            }
            else if (returnValue.Count > 1)
            {   // multiple HiPro devices in the system. Ask the device type from the driver.
                // Short-circuit evaluation means Login is only tried after LockComPort succeeds.
                // If either fails, the device is treated as HiPro1.
                if (HiProDll.LockComPort() && HiProDll.Login(handle))
                {
                    bool state = false;
                    // GetDeviceType fills state through the ref argument, and true means HiPro2.
                    HiProDll.GetDeviceType(ref state);
                    if (state == true)
                        hiPro2 = true;
                    else
                        hiPro2 = false;
                }
                else
                    hiPro2 = false;
            }
            else
                hiPro2 = false;
            return hiPro2;
        }

        /// <summary>
        /// If this form gets deactivate.
        /// </summary>
        public override void Deactivate()
        {
            // Removes the handler from the same selector that Activate subscribed to, because
            // hiPro2 only changes in Activate.
            if (hiPro2)
                hiProFirmwareSelect.StartFirmwareUpgrade -= hiProFirmwareSelect_StartFirmwareUpgrade;
            else
                hiProLegacyFirmwareSelect.StartFirmwareUpgrade -= hiProLegacyFirmwareSelect_StartFirmwareUpgrade;

            
            base.Deactivate();
        }

        /// <summary>
        /// Update GUI status based on the current state
        /// </summary>
        private void UpdateGUIStatus()
        {
            // Notify Calibration Wizard,  do they have firmware or not
            if(BtnEnableChanged != null)
            {
                // The return value is discarded. The call runs only when someone listens to
                // BtnEnableChanged, and it happens before that listener re-reads the button
                // properties.
                ValidFirmware(true);
                BtnEnableChanged(this, null);
            }
            // Only the error state draws the heading in red. Every other state resets it to black.
            if (updateState != UpdateState.Update_error)
                headingLabel.ForeColor = Color.Black;
            else
                headingLabel.ForeColor = Color.Red;

            switch (updateState)
            {
                case UpdateState.Idle:
                    this.Cursor = Cursors.Default;
                    // In the Idle state the heading depends on whether the active selector reports
                    // newer firmware. With nothing newer, the warning in label2 is blanked.
                    if ((hiPro2 && hiProFirmwareSelect.NewFirmwareAvailable()) || (!hiPro2 && hiProLegacyFirmwareSelect.NewFirmwareAvailable()))
                    {
                        headingLabel.Text = StringResources.strSelectFirmware;
                        label2.Text = StringResources.strDontTurnOff;
                    }
                    else
                    {
                        headingLabel.Text = StringResources.strFirmwareUptodate;
                        label2.Text = "";
                    }

                    headingLabel.Visible = true;
                    label1.Visible = false;
                    label2.Visible = true;

                    if (hiPro2)
                    {
                        hiProFirmwareSelect.Visible = true;
                        hiProLegacyFirmwareSelect.Visible = false;
                    }
                    else
                    {
                        hiProFirmwareSelect.Visible = false;
                        hiProLegacyFirmwareSelect.Visible = true;
                    }

                    progressBarUpgrade.Visible = false;

                    break;
                case UpdateState.Updating:
                    this.Cursor = Cursors.WaitCursor;
                    headingLabel.Text = StringResources.strFirmwareUpgradeInProgress;
                    // Clearing label1 means the first non-empty progress comment always differs
                    // from it and so gets shown by the progress handlers.
                    label1.Text = "";

                    headingLabel.Visible = true;
                    label1.Visible = true;
                    label2.Visible = true;
                    hiProFirmwareSelect.Visible = false;
                    hiProLegacyFirmwareSelect.Visible = false;

                    progressBarUpgrade.Visible = true;
                    break;
                case UpdateState.Update_Succesful:
                    this.Cursor = Cursors.Default;
                    label2.Text = StringResources.strConfigurationFinish;

                    headingLabel.Text = StringResources.strFirmwareUpdateSucces;
                    headingLabel.Visible = true;
                    label1.Visible = false;
                    label2.Visible = true;
                    hiProFirmwareSelect.Visible = false;
                    hiProLegacyFirmwareSelect.Visible = false;
   
                    progressBarUpgrade.Visible = false;
                    break;
                case UpdateState.Update_error:
                    this.Cursor = Cursors.Default;
                    headingLabel.Text = StringResources.strFirmwareUpdateFailed;
                    headingLabel.Visible = true;
                    label1.Visible = false;
                    label2.Visible = true;
                    if (hiPro2)
                    {
                        hiProFirmwareSelect.Visible = true;
                        hiProLegacyFirmwareSelect.Visible = false;
                    }
                    else
                    {
                        hiProFirmwareSelect.Visible = false;
                        hiProLegacyFirmwareSelect.Visible = true;
                    }

                    progressBarUpgrade.Visible = false;

                    // Puts the bar back at the minimum of the active range, 0 or 148, so a retry
                    // starts from empty.
                    if (hiPro2)
                        progressBarUpgrade.Value = 0;
                    else 
                        progressBarUpgrade.Value = 148;
                    break;
                default:
                    break;
            }
        }

        void hiProFirmwareSelect_StartFirmwareUpgrade(FirmwareFileEntry firmwareEntry)
        {
            // Setting Updating before the worker starts disables Previous and Finish and hides the
            // selectors while flashing runs.
            updateState = UpdateState.Updating;
            UpdateGUIStatus();

            FTDI_port = new FTDI_control();

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(UpdateFirmware);

            // The selected entry travels as the worker argument and is cast back in
            // UpdateFirmware.
            bw.RunWorkerAsync(firmwareEntry);            
        }

        void hiProLegacyFirmwareSelect_StartFirmwareUpgrade( HiProLegacyFirmwareFileEntry firmwareEntry)
        {
            updateState = UpdateState.Updating;
            UpdateGUIStatus();

            // The legacy updater receives the window handle and the legacy progress callback,
            // which checks the 148–510 range.
            hiproLegacyUpdate = new Hipro_upd(this.Handle, new Hipro_upd.progressBar_event_type(Update_progressBar_event_legacy));

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(UpdateLegacyFirmware);

            bw.RunWorkerAsync(firmwareEntry);  
        }

        private void FirmwareUpgradeCompleted(bool status)
        {
            // True means the download failed. The selector is re-initialised so the user can pick
            // firmware again.
            if( status ==  true)
            {
                updateState = UpdateState.Update_error;
                hiProFirmwareSelect.Init();
            }
            else
                updateState = UpdateState.Update_Succesful;

            // Closes the FTDI port on both success and failure.
            FTDI_port.close();

            if (updateState == UpdateState.Update_Succesful)
            {
                // Check is there new firmware available every 1s, maximum 20 time
                for (int i = 0; i < 20; i++)
                {
                    // Runs on the UI thread, so the form stays unresponsive while polling. If the
                    // firmware reads valid on the third check, about 2 seconds pass. If it never
                    // does, about 20 seconds pass before UpdateGUIStatus.
                    if (ValidFirmware(true))
                        break;
                    Thread.Sleep(1000); 
                }
            }
            
            UpdateGUIStatus();
        }

        private void LegacyFirmwareUpgradeCompleted(bool status)
        {
            if (status == true)
            {
                updateState = UpdateState.Update_error;
                // Legacy counterpart of FirmwareUpgradeCompleted, without an FTDI port to close.
                hiProLegacyFirmwareSelect.Init();
            }
            else
                updateState = UpdateState.Update_Succesful;

            if (updateState == UpdateState.Update_Succesful)
            {
                // Check is there new firmware available every 1s, maximum 20 time
                for (int i = 0; i < 20; i++)
                {
                    if (ValidFirmware(true))
                        break;
                    Thread.Sleep(1000); 
                }
            }

            UpdateGUIStatus();
        }

        private void UpdateFirmware(object sender, DoWorkEventArgs e)
        {
            // Starts out as failure. Only a bootloader download result can change it.
            fwDownloadFailed = true;
            FirmwareFileEntry firmwareEntry = (FirmwareFileEntry)e.Argument;

            try
            {
                // close port to remove error in flashing.
                 HiProDll.Logout();

                // The bootloader path runs only when Open_FTDI returns false, which happens when
                // the port was already open or when FTDI_port.Open returned something other than
                // true.
                if (Open_FTDI() == false)
                {
                    bootloader = new STM32_bootloader(FTDI_port, new STM32_bootloader.progressBar_event_type(Update_progressBar_event));

                    // If the device is not in bootloader mode, nothing is flashed and
                    // fwDownloadFailed stays true.
                    if (bootloader.bootloader_mode == true)
                    {
                        // The return value of Download_flash_block is stored directly as the
                        // failure flag.
                        fwDownloadFailed = bootloader.Download_flash_block(firmwareEntry.FirmwareFileInfo,firmwareEntry.FirmwareFlash,true);
                    }

                }
                else
                    fwDownloadFailed = true;
            
                // Runs whenever no exception was thrown, so the bar shows 100 and "Done" even
                // after a failed download.
                Update_progressBar_event(100,"Done");
               
            }
            catch (System.Exception)
            {
                fwDownloadFailed = true;
            }
            e.Result = fwDownloadFailed;

            // A bit hacky.. wait until UI thread updates things.
            IAsyncResult ir;
            // Posts the completion method to the UI thread. It then polls every 50 ms until that
            // method has finished, so the worker ends only after updateState and the GUI are
            // updated.
            ir = BeginInvoke(new UpgradeComplete(FirmwareUpgradeCompleted), new object[] { fwDownloadFailed });

            while (!ir.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private void UpdateLegacyFirmware(object sender, DoWorkEventArgs e)
        {   
            // Worker for HiPro1. Unlike UpdateFirmware, fwDownloadFailed is not reset first, so it
            // only changes through the updater's return value or an exception.
            HiProLegacyFirmwareFileEntry firmwareEntry = (HiProLegacyFirmwareFileEntry)e.Argument;

            try
            {
                // The updater's return value is the failure flag: true means the upgrade failed.
                fwDownloadFailed = hiproLegacyUpdate.StartFirmwareUpgrade(firmwareEntry);
            }
            catch (System.Exception)
            {
                fwDownloadFailed = true;
            }
            e.Result = fwDownloadFailed;

            // A bit hacky.. wait until UI thread updates things.
            IAsyncResult ir;
            // Same hand-off to the UI thread as in UpdateFirmware, but for the legacy completion
            // method.
            ir = BeginInvoke(new UpgradeComplete(LegacyFirmwareUpgradeCompleted), new object[] { fwDownloadFailed });

            while (!ir.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private void Update_progressBar_event(int procents, String Comments)
        {
            // Called from the bootloader on the worker thread. Invoke re-enters this method on the
            // UI thread and blocks the worker until it returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new STM32_bootloader.progressBar_event_type(Update_progressBar_event), new object[] { procents, Comments });
            }
            else
            {
                // Values outside 0–100 leave the bar unchanged, which keeps Value inside the
                // HiPro2 range set in Activate.
                if ((procents >= 0) && (procents <= 100))
                    progressBarUpgrade.Value = procents;
                // Text changes and the forced repaints only happen for a new, non-empty comment. A
                // repeated or empty comment updates only the bar value.
                if ((Comments != label1.Text) && (Comments != ""))
                {
                    label1.Text = Comments;
                    label1.Update();
                    progressBarUpgrade.Update();
                }
            }
        }

        private void Update_progressBar_event_legacy(int procents, String Comments)
        {
            if (this.InvokeRequired)
            {
                // Uses the bootloader's delegate type for the marshalled call, which has the same
                // parameters as this method.
                this.Invoke(new STM32_bootloader.progressBar_event_type(Update_progressBar_event_legacy), new object[] { procents, Comments });
            }
            else
            {
                if ((procents >= 148) && (procents <= 510))
                    progressBarUpgrade.Value = procents;
                if ((Comments != label1.Text) && (Comments != ""))
                {
                    label1.Text = Comments;
                    label1.Update();
                }
                // Unlike the HiPro2 handler, this repaints the bar on every call, not only when
                // the comment changes.
                progressBarUpgrade.Update();
            }
        }

        /// <summary>
        /// Open the first FTDI device found.
        /// Returns false if the port is already open.
        /// </summary>
        private bool Open_FTDI()
        {
            // Stays true when Scan returns null, when Open returns true, or when an exception is
            // caught, including an empty scan array where result[0] throws. It becomes false only
            // when the port is already open or Open returns anything other than true.
            bool return_value = true;

            try
            {
                if (FTDI_port.IsOpen == true)
                    return false;

                // search FTDI device and open first one found.
                FTDI_scan_result[] result = FTDI_port.Scan();

                if (result != null)
                {
                    if (FTDI_port.Open(result[0]) != true)
                        return_value = false;
                }

            }
            catch (System.Exception)
            {
                return_value = true;
            }

            return return_value;
        }

        #endregion

        /// <summary>
        /// Builds the page's controls. ApplyResources supplies their sizes, positions and texts
        /// from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(FwUpgradeStatusForm));
            this.hiProLegacyFirmwareSelect = new HiPro2Configuration.HiProLegacyFirmwareSelect();
            this.hiProFirmwareSelect = new HiPro2Configuration.HiProFirmwareSelect();
            this.progressBarUpgrade = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.headingLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // hiProLegacyFirmwareSelect
            // 
            resources.ApplyResources(this.hiProLegacyFirmwareSelect, "hiProLegacyFirmwareSelect");
            this.hiProLegacyFirmwareSelect.ForeColor = System.Drawing.Color.Black;
            this.hiProLegacyFirmwareSelect.Name = "hiProLegacyFirmwareSelect";
            // 
            // hiProFirmwareSelect
            // 
            resources.ApplyResources(this.hiProFirmwareSelect, "hiProFirmwareSelect");
            this.hiProFirmwareSelect.ForeColor = System.Drawing.Color.Black;
            this.hiProFirmwareSelect.Name = "hiProFirmwareSelect";
            // 
            // progressBarUpgrade
            // 
            resources.ApplyResources(this.progressBarUpgrade, "progressBarUpgrade");
            this.progressBarUpgrade.Name = "progressBarUpgrade";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label1.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // headingLabel
            // 
            resources.ApplyResources(this.headingLabel, "headingLabel");
            this.headingLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.headingLabel.ForeColor = System.Drawing.Color.Black;
            this.headingLabel.Name = "headingLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Name = "label2";
            // 
            // FwUpgradeStatusForm
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.Controls.Add(this.hiProLegacyFirmwareSelect);
            this.Controls.Add(this.hiProFirmwareSelect);
            this.Controls.Add(this.progressBarUpgrade);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.headingLabel);
            this.Controls.Add(this.label2);
            resources.ApplyResources(this, "$this");
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FwUpgradeStatusForm";
            this.ResumeLayout(false);

        }
        
        #region WizardBase overloads

        /// <summary>
        /// Previous button overload
        /// This activate Previous button,  so we can return to previous page.
        /// </summary>
        public override bool PreviousEnabled
        {
            get
            {
                
                // Going back is blocked only while an upgrade is running.
                if (updateState != UpdateState.Updating)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Next button overload
        /// The Next button is always disabled on this page.
        /// </summary>
        public override bool NextEnabled
        {
            get
            {
                // This is the last page, so Next is never offered.
                return false;
            }
        }

        
        /// <summary>
        /// Finish button overload
        /// This activate Finish button, so we can Finish Configuration Wizard
        /// when the firmware is valid and no update is running or failed.
        /// </summary>
        public override bool FinishEnabled
        {
            get
            {
                // Finish needs an idle or successful state plus valid firmware. After a failed
                // upgrade it stays disabled until a retry succeeds.
                if ((updateState != UpdateState.Updating) && (updateState != UpdateState.Update_error) && ValidFirmware(true))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Close button overload
        /// This activate Close button, so we can Cancel Configuration Wizard.
        /// </summary>
        public override bool CloseEnabled
        {
            get
            {
                // No firmware. Allow close button -> force firmware download
                if ((ValidFirmware(false) == false) && (updateState != UpdateState.Updating) && (updateState != UpdateState.Update_Succesful))
                    return true;
                // Update error, allow retry
                if (updateState == UpdateState.Update_error)
                    return true;
                // For example, when idle with valid firmware, or after a successful update, Close
                // stays disabled.
                return false;
            }
        }

        /// <summary>
        /// Raised by UpdateGUIStatus so the hosting wizard re-reads the button properties.
        /// </summary>
        public event EventHandler BtnEnableChanged;


        /// <summary>
        /// Finish within a wizard page
        /// Allowed whenever no update is running.
        /// </summary>
        public override bool Finish()
        {
            // Finishing is refused only while flashing is in progress.
            if (updateState != UpdateState.Updating)
                return true;
            return false;
        }

        /// <summary>
        /// Forwards the update flag to the selector of the current generation, so the result
        /// depends on the hiPro2 value set in Activate.
        /// </summary>
        private bool ValidFirmware(bool update)
        {
            if (hiPro2)
            {
                if (hiProFirmwareSelect.ValidHiProFirmware(update) == true)
                    return true;
                else
                    return false;
            }
            else
            {
                if (hiProLegacyFirmwareSelect.ValidHiProFirmware(update) == true)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Cancel button overload
        /// Because we have close button, we need to use only Close button.
        /// Lets make Cancel to be always disabled
        /// </summary>
        public override bool Cancel()
        {
            // Always false, so only the Close button ends the wizard from this page.
            return false;
        }
        #endregion

    }
}
