/*
 * Reads the firmware version of the connected unit, scans a "firmware" folder beside the executing
 * assembly for .ot1 files, and offers the valid ones in a combo box with the newest preselected.
 * Init runs these three steps in order. The version text it reads is shared state that
 * ValidHiProFirmware, DifferentFirmware, NewFirmwareAvailable and the upgrade button all parse
 * with System.Version. The upgrade button is enabled only when the selected file's version differs
 * from the unit's. Clicking it asks for confirmation on a downgrade, then raises
 * StartFirmwareUpgrade with the selected entry, leaving the flashing itself to the subscriber.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using HINet4;
using hipro2_update;
using System.Linq;

namespace HiPro2Configuration
{
    public partial class HiProFirmwareSelect : UserControl
    {
        public delegate void FirmwareUpgradeHandler(FirmwareFileEntry firmwareEntry);
        /// <summary>
        /// Raised from the upgrade button with the selected entry; nothing is raised when no
        /// handler is attached or the user declines a downgrade.
        /// </summary>
        public event FirmwareUpgradeHandler StartFirmwareUpgrade;

        /// <summary>
        /// Filled by GetExtendedSystemID; blank text means no version could be read from the unit.
        /// </summary>
        StringBuilder version = new StringBuilder(10);
        StringBuilder buildTime = new StringBuilder(21);
        int id_low;
        int id;
        int id_high;
        StringBuilder copyright = new StringBuilder(35);
        /// <summary>
        /// Bound to the combo box; entries are only cleared and refilled when at least one .ot1
        /// file is found.
        /// </summary>
        private FirmwareFileEntryList firmwareFileEntries = new FirmwareFileEntryList();


        /// <summary>
        /// Only builds the controls; Init must follow before SelectedFirmware or the version checks
        /// have any data.
        /// </summary>
        public HiProFirmwareSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This must be called right after the above constructor
        /// </summary>
        public void Init()
        {
            // Must run before PopulateFirmwareComboBox, whose DifferentFirmware call compares
            // against the version read here.
            GetCurrentVersion();
            GetAvailableVersions();
            PopulateFirmwareComboBox();
        }

        /// <summary>
        /// Determines whether the hipro unit is connected and has valid firmware loaded.
        /// </summary>
        /// <returns></returns>
        public bool ValidHiProFirmware(bool update)
        {
            // With false, the cached version from the last read is used and the unit is not
            // queried.
            if (update)
            {
                GetCurrentVersion();
            }
            // A failed read leaves the fresh, empty builder from GetCurrentVersion, so it reports
            // false.
            if (version.ToString().Trim() != "")
            {
                return true;
            }
            return false;
        }

        #region Properties

        /// <summary>
        /// This property returns the firmware entry that is tied to the item selected 
        /// in the combobox.
        /// </summary>
        public FirmwareFileEntry SelectedFirmware
        {
            // Null when nothing is selected; the cast relies on the DataSource being
            // firmwareFileEntries.
            get { return (FirmwareFileEntry)selectedVersionComboBox.SelectedItem; } 
        }

        #endregion

        private bool GetCurrentVersion()
        {
            // Clearing first means a failed login or query leaves blank text and an empty version
            // rather than stale values.
            currentVersionTextBox.Text = "";
            version = new StringBuilder(10);

                // The COM port lock is held across login, query and logout and released on every
                // return path; any new early return must unlock too.
                HiProDll.LockComPort();
                // Logs in only when no session exists, but Logout below still runs even if the
                // session was already open before this call.
                if (!HiProDll.LoggedIn(Handle) && !HiProDll.Login(Handle))
                {
                    HiProDll.UnLockComPort();
                    return false;
                }
                if (!HiProDll.GetExtendedSystemID(version, buildTime, ref id_low, ref id, ref id_high, copyright))
                {
                    HiProDll.Logout();
                    HiProDll.UnLockComPort();
                    return false;
                }
                currentVersionTextBox.Text = version.ToString();
                HiProDll.Logout();
                HiProDll.UnLockComPort();
            
            return true;

        }

        /// <summary>
        /// This function is responsible for ensuring that all the available firmware
        /// is gathered and made available for the selection dialog.
        /// </summary>
        private void GetAvailableVersions()
        {
            // read_flash_content returns true on error, so an entry is added only when it returns
            // false.
            bool error = false;

            // Look for ot1 files in the firmware directory.
            String[] files = null;
            // Resolved from the assembly location, not the working directory.
            String path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "firmware");
            if (Directory.Exists(path))
            {
                files = Directory.GetFiles(path, "*.ot1");
            }

            if (files != null && files.Length > 0)
            {
                firmwareFileEntries.Clear();
                foreach (String file in files)
                {
                    // Each file gets its own upgrader, stored in the entry together with its info
                    // and flash image for the upgrade handler.
                    Jaltatec_firmware_cl upgrader = new Jaltatec_firmware_cl();
                    Jaltatec_firmware_file_info firmwareFileInfo;
                    Flash_mirror_class firmwareFlash;
                    error = upgrader.read_flash_content(file, out firmwareFileInfo, out firmwareFlash);


                    if (!error)
                    {
                        // Files read without error but not marked valid are skipped silently.
                        if (firmwareFileInfo.Valid_file)
                        {
                            firmwareFileEntries.Add(new FirmwareFileEntry(upgrader, firmwareFileInfo, firmwareFlash));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Populates the firmware combobox and also selects the most recent version
        /// </summary>
        private void PopulateFirmwareComboBox()
        {
            if (firmwareFileEntries != null && firmwareFileEntries.Count > 0)
            {
                // Binding the DataSource selects the first item, so SelectedFirmware is set when
                // the button state is computed below.
                selectedVersionComboBox.DataSource = firmwareFileEntries;
                selectedVersionComboBox.DisplayMember = "Version";
                selectedVersionComboBox.ValueMember = "Self";

                if (DifferentFirmware(SelectedFirmware.FirmwareFileInfo))
                {
                    buttonUpgrade.Enabled = true;
                }
                else
                {
                    buttonUpgrade.Enabled = false;
                }
            }
            else
            {
                selectedVersionComboBox.Enabled = false;
                buttonUpgrade.Enabled = false;
            }

            // With zero or one entry there is nothing to choose, so the combo box stays disabled.
            if (firmwareFileEntries.Count < 2)
            {
                selectedVersionComboBox.Enabled = false;
            }

            // Select the newest available version
            Version newestVersion = firmwareFileEntries.GetNewestVersion(firmwareEntry => new Version(firmwareEntry.Version));
            // Version compares numerically: for files 1.2.0 and 1.10.0, 1.10.0 is newest, where a
            // string comparison would pick 1.2.0. Setting SelectedItem raises
            // SelectedIndexChanged, which refreshes the button.
            foreach (var item in selectedVersionComboBox.Items)
            {
                if (new Version(((FirmwareFileEntry)item).Version) == newestVersion)
                {
                    selectedVersionComboBox.SelectedItem = item;
                }
            }
        }


        /// <summary>
        /// Blank or unparsable unit text counts as 0.0.0. Comparison is exact Version equality, so
        /// unit "1.4" and file "1.4.0" count as different because the missing build part is -1, not
        /// 0. A null info returns false.
        /// </summary>
        private bool DifferentFirmware(Jaltatec_firmware_file_info firmwareInfo)
        {
            Version version1 = null;

            if (version.ToString().Trim() != "")
            {
                try
                {
                    version1 = new Version(version.ToString());
                }
                catch (Exception)
                {
                    // The version failed to be parsed, just assume an old version and try to update it.
                    version1 = new Version("0.0.0");
                }
            }
            else
            {
                version1 = new Version("0.0.0");
            }

            if (firmwareInfo != null)
            {
                Version version2 = new Version(firmwareInfo.Version);
                if (version2 != version1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any file version is strictly greater than the unit's. For example, unit "2.1"
        /// with files 2.0.5 and 2.1.3 gives true, since 2.1.3 &gt; 2.1. Blank or unparsable unit
        /// text counts as 0.0.0.
        /// </summary>
        public bool NewFirmwareAvailable()
        {
            Version version1 = null;
            bool newFirmware = false;

            if (version.ToString().Trim() != "")
            {
                try
                {
                    version1 = new Version(version.ToString());
                }
                catch (Exception)
                {
                    // The version failed to be parsed, just assume an old version and try to update it.
                    version1 = new Version("0.0.0");
                }
            }
            else
            {
                version1 = new Version("0.0.0");
            }

            if (firmwareFileEntries != null)
            {
                foreach (FirmwareFileEntry firmwareEntry in firmwareFileEntries)
                {
                    Version version2 = new Version(firmwareEntry.Version);
                    if (version2 > version1)
                    {
                        newFirmware = true;
                    }
                }
            }
            return newFirmware;
        }


        /// <summary>
        /// This function is called whenever the upgrade button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            Version version1 = null;
            Version version2 = null;
            bool valid = true;

            if (SelectedFirmware != null)
            {
                version2 = new Version(SelectedFirmware.Version);
            }

            if (version.ToString().Trim() != "")
            {
                try
                {
                    version1 = new Version(version.ToString());
                }
                catch (Exception)
                {
                    // Unlike the other checks, an unparsable unit version becomes null here, which
                    // skips the downgrade prompt below.
                    version1 = null;
                }
            }

            // Warn if downgrade is attempted.
            if (version2 != null && version1 != null && version2 < version1)
            {
                // For example, unit 2.1.0 with 2.0.5 selected shows the prompt; answering No
                // cancels the upgrade.
                if (MessageBox.Show(this, StringResources.strFirmwareDowngradeDescription, StringResources.strFirmwareDowngradeCaption, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    valid = false;
                }
            }

            if (StartFirmwareUpgrade != null)
            {
                if (valid)
                {
                    StartFirmwareUpgrade(SelectedFirmware);
                }
            }
        }


        /// <summary>
        /// Enables the upgrade button only when the selected firmware differs from the
        /// version currently on the unit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectedVersionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Re-evaluated on every selection change, including the one made programmatically when
            // the newest version is preselected.
            if (DifferentFirmware(SelectedFirmware.FirmwareFileInfo))
            {
                // Enable the update button...
                buttonUpgrade.Enabled = true;
            }
            else
            {
                buttonUpgrade.Enabled = false;
            }
        }


    }
    
}
