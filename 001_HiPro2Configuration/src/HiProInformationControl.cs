/*
 * Shows a WinForms panel of details read from a HI-PRO device over the HINet4.HiProDll interface:
 * the port it was found on, its firmware version, its serial number and its self-test result. The
 * constructor builds the labels and group boxes from localized resources. GetHiProInformation then
 * locks the COM port and logs in, queries the DLL and fills the labels, and finally logs out and
 * unlocks. The hipro2 flag picks the extended DLL calls and the 40-bit self-test layout; otherwise
 * the basic calls and the 24-bit layout are used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace HiPro2Configuration
{
	/// <summary>
	/// Control for getting information about the HI-PROs system details,
	/// i.e. self-test status, serial no., firmware version etc.
	/// </summary>
	public class HiProInformationControl : UserControl
	{
		/// <summary>
		/// Releases the resources used by the control
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Only the components container is disposed explicitly; the child labels are released
			// through base.Dispose as members of Controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the user control
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HiProInformationControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comPort = new System.Windows.Forms.Label();
            this.usbPort = new System.Windows.Forms.Label();
            this.comPortLabel = new System.Windows.Forms.Label();
            this.usbPortLabel = new System.Windows.Forms.Label();
            this.foundOnLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.selfTest = new System.Windows.Forms.Label();
            this.firmwareVersion = new System.Windows.Forms.Label();
            this.serialNumber = new System.Windows.Forms.Label();
            this.selfTestLabel = new System.Windows.Forms.Label();
            this.firmwareVersionLabel = new System.Windows.Forms.Label();
            this.serialNumberLabel = new System.Windows.Forms.Label();
            this.hiproInformaionLabel = new System.Windows.Forms.Label();
            this.selfTestSucces = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comPort);
            this.groupBox1.Controls.Add(this.usbPort);
            this.groupBox1.Controls.Add(this.comPortLabel);
            this.groupBox1.Controls.Add(this.usbPortLabel);
            this.groupBox1.Controls.Add(this.foundOnLabel);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // comPort
            // 
            resources.ApplyResources(this.comPort, "comPort");
            this.comPort.Name = "comPort";
            // 
            // usbPort
            // 
            resources.ApplyResources(this.usbPort, "usbPort");
            this.usbPort.Name = "usbPort";
            // 
            // comPortLabel
            // 
            resources.ApplyResources(this.comPortLabel, "comPortLabel");
            this.comPortLabel.Name = "comPortLabel";
            // 
            // usbPortLabel
            // 
            resources.ApplyResources(this.usbPortLabel, "usbPortLabel");
            this.usbPortLabel.Name = "usbPortLabel";
            // 
            // foundOnLabel
            // 
            resources.ApplyResources(this.foundOnLabel, "foundOnLabel");
            this.foundOnLabel.Name = "foundOnLabel";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.selfTestSucces);
            this.groupBox2.Controls.Add(this.selfTest);
            this.groupBox2.Controls.Add(this.firmwareVersion);
            this.groupBox2.Controls.Add(this.serialNumber);
            this.groupBox2.Controls.Add(this.selfTestLabel);
            this.groupBox2.Controls.Add(this.firmwareVersionLabel);
            this.groupBox2.Controls.Add(this.serialNumberLabel);
            this.groupBox2.Controls.Add(this.hiproInformaionLabel);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // selfTest
            // 
            resources.ApplyResources(this.selfTest, "selfTest");
            this.selfTest.Name = "selfTest";
            // 
            // firmwareVersion
            // 
            resources.ApplyResources(this.firmwareVersion, "firmwareVersion");
            this.firmwareVersion.Name = "firmwareVersion";
            // 
            // serialNumber
            // 
            resources.ApplyResources(this.serialNumber, "serialNumber");
            this.serialNumber.Name = "serialNumber";
            // 
            // selfTestLabel
            // 
            resources.ApplyResources(this.selfTestLabel, "selfTestLabel");
            this.selfTestLabel.Name = "selfTestLabel";
            // 
            // firmwareVersionLabel
            // 
            resources.ApplyResources(this.firmwareVersionLabel, "firmwareVersionLabel");
            this.firmwareVersionLabel.Name = "firmwareVersionLabel";
            // 
            // serialNumberLabel
            // 
            resources.ApplyResources(this.serialNumberLabel, "serialNumberLabel");
            this.serialNumberLabel.Name = "serialNumberLabel";
            // 
            // hiproInformaionLabel
            // 
            resources.ApplyResources(this.hiproInformaionLabel, "hiproInformaionLabel");
            this.hiproInformaionLabel.Name = "hiproInformaionLabel";
            // 
            // selfTestSucces
            // 
            resources.ApplyResources(this.selfTestSucces, "selfTestSucces");
            this.selfTestSucces.Name = "selfTestSucces";
            // 
            // HiProInformationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "HiProInformationControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
		/// <summary>
		/// Constructor
		/// </summary>
		public HiProInformationControl() {
			// Every label must exist before GetHiProInformation runs, because that method only
			// sets Text, Visible and ForeColor on them.
			InitializeComponent();
		}

		/// <summary>
		/// Gets information about the HI-PRO
		/// </summary>
		/// <param name="foundOnUsb">true if HI-PRO was located on a USB port</param>
		/// <param name="foundOnCom">true if HI-PRO was located on a COM port</param>
		/// <param name="hipro2">true if HI-PRO 2 found, false otherwise</param>
		/// <returns>true if information was successfully retrieved, false otherwise</returns>
		public bool GetHiProInformation(bool foundOnUsb, bool foundOnCom, bool hipro2) {
			StringBuilder systemIdSb = new StringBuilder(21);
			StringBuilder manufDateSb = new StringBuilder(5);
			StringBuilder firmcodeSb = new StringBuilder(5);
			StringBuilder extendSn = new StringBuilder(6);
			StringBuilder firmcodeSbExt = new StringBuilder(21);

			byte[] raw_status = new byte[5];
			StringBuilder comSettings = new StringBuilder(20);

			// -1 marks a port number not yet parsed, and the COM label at the end checks for it.
			int comPortNumber = -1;
			//Get HI-PRO information
			StringBuilder extendedVersion = new StringBuilder(10);
			StringBuilder extendedMSN = new StringBuilder(21);
			StringBuilder tmpEightCharField = new StringBuilder(35);
			int nCurrentVersion = 0;
			int nCurrentVersionRam = 0;
			int dspPerfEnum = 0;
			//Lock the comport
            HINet4.HiProDll.LockComPort();
            // Parent must already be set, since its Handle is passed to the login calls. Login is
            // skipped when LoggedIn already reports true. The finally block calls Logout and
            // UnLockComPort on every exit, including each early return of false, so the port is
            // not left locked.
            try {
                //Login and retreive information before unlocking the port

                if (!HINet4.HiProDll.LoggedIn(Parent.Handle) && !HINet4.HiProDll.Login(Parent.Handle)) {
                    return false;
                }

                //Get comport settings
                if (HINet4.HiProDll.GetComSettings(comSettings)) {
                    // All the digits after "COM" are parsed, so COM10 and up show in full.
                    int startPos = comSettings.ToString().IndexOf("COM") + 3;
                    int.TryParse(new string(comSettings.ToString().Substring(startPos).TakeWhile(char.IsDigit).ToArray()), out comPortNumber);
                }

                //Retrieve name, firmware version etc.
                if (!HINet4.HiProDll.GetSystemID(systemIdSb, manufDateSb, firmcodeSb, extendSn, firmcodeSbExt)) {
                    // A failed system ID read returns false before any label is touched, so the
                    // control keeps its earlier text.
                    return false;
                }

                // The extended system ID supplies the firmware version shown for a HI-PRO 2.
                if (hipro2) {
                    if (!HINet4.HiProDll.GetExtendedSystemID(extendedVersion, extendedMSN, ref nCurrentVersion,
                                                             ref nCurrentVersionRam, ref dspPerfEnum,
                                                             tmpEightCharField)) {
                        return false;
                    }
                }

                //Retrieve serial no. for HI-PROs older than 1150
                if (systemIdSb.ToString().Trim() == "HI-PRO VER 02" && !HINet4.HiProDll.GetExtendedSN(extendSn)) {
                    // extendSn is only re-read for the "HI-PRO VER 02" system ID; in every other
                    // case it keeps what GetSystemID wrote into it.
                    return false;
                }

                //Retrieve hardware self test status
                long statusInt = 0;
                // Set when the 24-bit status matches one exact byte pattern, which is then shown
                // as a pass.
                bool old = false;
                if (hipro2) {
                    if (!HINet4.HiProDll.GetExtendedSelfTestStatus(raw_status)) {
                        return false;
                    }

                    // The five bytes are combined least significant first. For example,
                    // {0x01,0,0,0,0x02} gives 0x0200000001, shown with X10 as "0200000001".
                    statusInt = ((long)raw_status[0]) | ((long)raw_status[1] << 8) | ((long)raw_status[2] << 16) |
                                ((long)raw_status[3] << 24) | ((long)raw_status[4] << 32);
                }
                else {
                    if (!HINet4.HiProDll.GetSelfTestStatus(raw_status)) {
                        return false;
                    }
                    // The three bytes are combined most significant first. For example,
                    // {0x01,0x02,0x03} gives 0x010203, shown with X6 as "010203".
                    statusInt = ((int)raw_status[0]) << 16 | ((int)raw_status[1] << 8) | ((int)raw_status[2]);
                    if (raw_status[0] == 0x8 && raw_status[1] == 0x24 && raw_status[2] == 0x80) {
                        old = true;
                    }
                }

                // Any nonzero status counts as a failure unless the pattern flag is set. A status
                // of zero, or the matched pattern, shows the green pass label.
                if (statusInt > 0 && !old) {
                    //Display self test errors
                    selfTest.Visible = true;
                    selfTestSucces.Visible = false;
                    selfTest.ForeColor = Color.Red;
                    if (hipro2) {
                        selfTest.Text = string.Format(StringResources.strSelfTestError, statusInt.ToString("X10"));
                    }
                    else {
                        selfTest.Text = string.Format(StringResources.strSelfTestError, statusInt.ToString("X6"));
                    }
                }
                else {
                    //Show message, that self test passed
                    selfTest.Visible = false;
                    selfTestSucces.Visible = true;
                    selfTestSucces.ForeColor = Color.Green;
                    selfTestSucces.Text = StringResources.strSelfTestPassed;
                }
                //Update labels with information read from HI-PRO
                if (foundOnUsb) {
                    usbPort.Text = StringResources.strYes;
                }
                else {
                    usbPort.Text = StringResources.strNo;
                }

                // The port name is shown only when the caller reports a COM find and a number was
                // parsed from the settings string.
                if (foundOnCom && comPortNumber != -1) {
                    comPort.Text = string.Format("COM{0}", comPortNumber);
                }
                else {
                    comPort.Text = StringResources.strComPortNotFound;
                }

                // For a HI-PRO 2 the version comes from the extended ID; otherwise it comes from
                // the firmware code of GetSystemID.
                if (hipro2) {
                    firmwareVersion.Text = extendedVersion.ToString();
                }
                else {
                    firmwareVersion.Text = firmcodeSb.ToString();
                }
                serialNumber.Text = extendSn.ToString();
            }
            finally {
                HINet4.HiProDll.Logout();
                HINet4.HiProDll.UnLockComPort();
            }

			// Reached only after every DLL query succeeded and all labels were updated.
			return true;
		}

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label comPort;
		private System.Windows.Forms.Label usbPort;
		private System.Windows.Forms.Label comPortLabel;
		private System.Windows.Forms.Label usbPortLabel;
		private System.Windows.Forms.Label foundOnLabel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label selfTest;
		private System.Windows.Forms.Label firmwareVersion;
		private System.Windows.Forms.Label serialNumber;
		private System.Windows.Forms.Label selfTestLabel;
		private System.Windows.Forms.Label firmwareVersionLabel;
		private System.Windows.Forms.Label serialNumberLabel;
		private System.Windows.Forms.Label hiproInformaionLabel;
		private System.Windows.Forms.Label selfTestSucces;
		private IContainer components;
	}
}
