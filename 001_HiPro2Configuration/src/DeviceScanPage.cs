/*
 * Wizard page that probes for a HI-PRO box each time it is activated or Retry is clicked. It
 * checks the USB manufacturers and a COM-port login, then has the information control read the
 * box's details. It raises BtnEnableChanged so the wizard re-reads NextEnabled, which returns
 * deviceFound.
 */
using System;
using System.Windows.Forms;
using HINet4;

namespace HiPro2Configuration
{
    /// <summary>
    /// Wizard page that looks for the connected HI-PRO and shows its details.
    /// </summary>
    public class DeviceScanPage : WizardBase, IGnoWizardPage
    {
        private Label statusLabel;
        private Button retryButton;
        private HiProInformationControl hiProInformationControl;
        /// <summary>
        /// Set only by SearchDevice and returned by NextEnabled, so Next stays disabled until a
        /// search succeeds.
        /// </summary>
        private bool deviceFound = false;

        public event EventHandler BtnEnableChanged;

        public DeviceScanPage()
        {
            InitializeComponent();

            Visible = false;
            retryButton.Text = StringResources.strRetrySearch;
        }

        /// <summary>
        /// Looks for the device each time the wizard shows this page.
        /// </summary>
        public override void Activate()
        {
            SearchDevice();
        }

        /// <summary>
        /// Looks for the HI-PRO on USB and, through a login, on the COM port, then shows what it
        /// found. Next is enabled only when a device was found.
        /// </summary>
        private void SearchDevice()
        {
            deviceFound = false;
            hiProInformationControl.Visible = false;
            retryButton.Visible = false;
            statusLabel.Text = StringResources.strScanningDevices;
            // Update repaints the label at once, because the probe below blocks the UI thread and
            // the scanning text would otherwise not show until it ends.
            statusLabel.Update();

            bool foundOnUsb = USB.GetManufacturer().Count > 0;
            // The && skips Login when the lock fails, and the Logout and UnLockComPort calls below
            // run either way, so the port is released after the probe.
            bool foundOnCom = HiProDll.LockComPort() && HiProDll.Login(Handle);
            HiProDll.Logout();
            HiProDll.UnLockComPort();

            if (foundOnUsb || foundOnCom)
            {
                bool hipro2 = FwUpgradeStatusForm.IsHiPro2(Handle);
                statusLabel.Text = hipro2 ? StringResources.strHiPro2Found : StringResources.strHiProFound;
                // deviceFound comes from the information control, not from the probes, so a box
                // seen on USB or COM still leaves Next disabled if reading its details fails.
                deviceFound = hiProInformationControl.GetHiProInformation(foundOnUsb, foundOnCom, hipro2);
                hiProInformationControl.Visible = deviceFound;
            }
            if (!deviceFound)
            {
                statusLabel.Text = StringResources.strNoDeviceFound;
                retryButton.Visible = true;
            }

            // Raised after every search so that the wizard re-reads the button properties; the
            // null check covers a page with no subscriber.
            if (BtnEnableChanged != null)
                BtnEnableChanged(this, EventArgs.Empty);
        }

        private void retryButton_Click(object sender, EventArgs e)
        {
            SearchDevice();
        }

        public override bool NextEnabled
        {
            get { return deviceFound; }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceScanPage));
            this.statusLabel = new System.Windows.Forms.Label();
            this.retryButton = new System.Windows.Forms.Button();
            this.hiProInformationControl = new HiPro2Configuration.HiProInformationControl();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            // 
            // retryButton
            // 
            resources.ApplyResources(this.retryButton, "retryButton");
            this.retryButton.Name = "retryButton";
            this.retryButton.UseVisualStyleBackColor = true;
            this.retryButton.Click += new System.EventHandler(this.retryButton_Click);
            // 
            // hiProInformationControl
            // 
            resources.ApplyResources(this.hiProInformationControl, "hiProInformationControl");
            this.hiProInformationControl.Name = "hiProInformationControl";
            // 
            // DeviceScanPage
            // 
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.retryButton);
            this.Controls.Add(this.hiProInformationControl);
            resources.ApplyResources(this, "$this");
            this.Name = "DeviceScanPage";
            this.ResumeLayout(false);
        }
    }
}
