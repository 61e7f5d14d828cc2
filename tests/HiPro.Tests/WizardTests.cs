/*
 * Drives the configuration wizard inside the test process. Each test writes a box state file and
 * firmware files, opens the form and clicks buttons found by control name. It then checks labels,
 * buttons and the state file. Application.DoEvents follows each step because the test thread is
 * the form's UI thread and no Application.Run pumps its messages. The state file path travels
 * through the HIPRO_DEVICE environment variable, and the firmware folder sits beside the wizard
 * assembly. Both are shared by the whole process, which is why the assembly-level attribute turns
 * test parallelization off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using HiPro2Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HiPro.Tests
{
    /// <summary>
    /// The configuration wizard as Program.Main starts it, on a box simulated by the stand-ins
    /// (state file in HIPRO_DEVICE) with firmware files in firmware/ beside the program.
    /// </summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// Box states are key=value lines without a version line; Box appends one. The HI-PRO 2 box
        /// has a usb entry and the legacy box an empty one, which the device page shows as Yes and
        /// No.
        /// </summary>
        private const string HiPro2Box = "usb=Oto\ncom=COM3,9600\nsystemid=HI-PRO 2\nserial=123456\nselftest=00 00 00 00 00\nbootloader=yes\n";
        private const string LegacyBox = "usb=\ncom=COM12,9600\nsystemid=HI-PRO VER 03\nserial=004711\nselftest=08 24 80\nbootloader=yes\n";

        /// <summary>
        /// Fixed path under the temp folder. The constructor deletes it so a state left by an
        /// earlier test does not count as a connected box.
        /// </summary>
        private string stateFile = Path.Combine(Path.GetTempPath(), "hipro-test-box.txt");
        /// <summary>
        /// Resolved beside the wizard assembly and recreated empty for each test, so only the
        /// firmware files a test writes are offered.
        /// </summary>
        private string firmwareFolder = Path.Combine(Path.GetDirectoryName(typeof(HiPro2ConfigurationWizardForm).Assembly.Location), "firmware");
        private HiPro2ConfigurationWizardForm wizard;

        public WizardTests()
        {
            // Set before any wizard is created, so the wizard opened later finds the box at this
            // path.
            Environment.SetEnvironmentVariable("HIPRO_DEVICE", stateFile);
            File.Delete(stateFile);
            if (Directory.Exists(firmwareFolder))
                Directory.Delete(firmwareFolder, true);
            Directory.CreateDirectory(firmwareFolder);
        }

        public void Dispose()
        {
            if (wizard != null)
                wizard.Dispose();
            File.Delete(stateFile);
            Directory.Delete(firmwareFolder, true);
        }

        private void Box(string state, string version)
        {
            // Box(HiPro2Box, "2.0.5") leaves the file ending in bootloader=yes then version=2.0.5.
            File.WriteAllText(stateFile, state + "version=" + version + "\n");
        }

        private void FirmwareFile(string name, string version)
        {
            // FirmwareFile("new.ot1", "2.1.0") writes version=2.1.0 then image of 2.1.0. The file
            // written as broken lacks the version line, and the tests expect it not to be offered.
            File.WriteAllText(Path.Combine(firmwareFolder, name), "version=" + version + "\nimage of " + version + "\n");
        }

        private void OpenWizard()
        {
            wizard = new HiPro2ConfigurationWizardForm();
            wizard.Show();
            // DoEvents handles the messages queued by Show, so the device page has its first state
            // before any assertion.
            Application.DoEvents();
        }

        /// <summary>
        /// A box at version old, firmware files of old and newest, and the wizard on its firmware page.
        /// </summary>
        private void OpenFirmwarePage(string box, string extension, string old, string newest)
        {
            Box(box, old);
            FirmwareFile("old" + extension, old);
            FirmwareFile("new" + extension, newest);
            OpenWizard();
            // Next leaves the device page for the firmware page.
            Click("nextButton");
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants. A missing name throws on [0] and a wrong type throws on
            // the cast; either way the test fails.
            return (T)parent.Controls.Find(name, true)[0];
        }

        private T Page<T>(string name) where T : Control
        {
            return Find<T>(wizard, name);
        }

        private void Click(string button, Control parent = null)
        {
            Button found = Find<Button>(parent ?? wizard, button);
            // Enabled is asserted first because PerformClick on a disabled button raises no Click,
            // and the test would otherwise go on as if it had been clicked.
            Assert.True(found.Enabled, button + " is enabled");
            found.PerformClick();
            Application.DoEvents();
        }

        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps messages while polling, every 10 ms for up to 20 s, so updates that reach the
            // form through its message loop show up. It then asserts once more.
            while (!done() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private string DeviceText(string label)
        {
            return Find<Label>(Page<DeviceScanPage>("deviceScanPage"), label).Text;
        }

        private Control Selector(bool hiPro2)
        {
            return Page<Control>(hiPro2 ? "hiProFirmwareSelect" : "hiProLegacyFirmwareSelect");
        }

        private string FirmwareHeading
        {
            get { return Find<Label>(Page<FwUpgradeStatusForm>("fwUpgradeStatusForm"), "headingLabel").Text; }
        }

        [Theory]
        [InlineData(HiPro2Box, "2.0.5", true, "COM3")]
        [InlineData(LegacyBox, "3.1", false, "COM12")]
        public void DevicePage_ShowsTheDetailsOfTheBox(string box, string version, bool hiPro2, string port)
        {
            Box(box, version);
            OpenWizard();

            // The legacy box's empty usb line shows as No and the HI-PRO 2 box's as Yes. Both
            // selftest lines count as passed.
            Assert.Equal(hiPro2 ? StringResources.strHiPro2Found : StringResources.strHiProFound, DeviceText("statusLabel"));
            Assert.Equal(hiPro2 ? StringResources.strYes : StringResources.strNo, DeviceText("usbPort"));
            Assert.Equal(port, DeviceText("comPort"));
            Assert.Equal(hiPro2 ? "123456" : "004711", DeviceText("serialNumber"));
            Assert.Equal(version, DeviceText("firmwareVersion"));
            Assert.Equal(StringResources.strSelfTestPassed, DeviceText("selfTestSucces"));
            Assert.True(Page<Label>("selfTestSucces").Visible);
            Assert.True(Page<Button>("nextButton").Enabled);
        }

        [Theory]
        [InlineData(HiPro2Box, "01 00 00 00 02", "0200000001")]
        [InlineData(LegacyBox, "08 24 81", "082481")]
        public void DevicePage_FailingSelfTestShowsItsCode(string box, string status, string code)
        {
            // Only the selftest line is replaced, since . stops at the newline. HI-PRO 2 "01 00 00
            // 00 02" is expected as 0200000001, in reverse byte order without spaces. Legacy "08
            // 24 81" is expected as 082481, in the same order.
            Box(Regex.Replace(box, "selftest=.*", "selftest=" + status), "2.0.5");
            OpenWizard();

            Assert.True(Page<Label>("selfTest").Visible);
            Assert.False(Page<Label>("selfTestSucces").Visible);
            Assert.Equal(string.Format(StringResources.strSelfTestError, code), DeviceText("selfTest"));
        }

        [Fact]
        public void DevicePage_NoBoxThenRetryFindsTheBoxConnectedSince()
        {
            // There is no Box call and the constructor deleted the state file, so the wizard opens
            // with no box and Next disabled.
            OpenWizard();
            Assert.Equal(StringResources.strNoDeviceFound, DeviceText("statusLabel"));
            Assert.False(Page<Button>("nextButton").Enabled);

            Box(HiPro2Box, "2.0.5");
            // Retry scans again and picks up the file written after the wizard opened.
            Click("retryButton");

            Assert.Equal(StringResources.strHiPro2Found, DeviceText("statusLabel"));
            Assert.True(Page<Button>("nextButton").Enabled);
        }

        [Theory]
        [InlineData(HiPro2Box, ".ot1", "2.0.5", "2.1.0", true)]
        [InlineData(LegacyBox, ".hex", "3.1", "3.2", false)]
        public void FirmwarePage_SelectsTheNewestValidFileAndUpgradesOnlyToAnotherVersion(string box, string extension, string old, string newest, bool hiPro2)
        {
            // This file has the right extension but no version line. The list still holds only old
            // and newest, 2 items.
            File.WriteAllText(Path.Combine(firmwareFolder, "broken" + extension), "no version here\n");
            OpenFirmwarePage(box, extension, old, newest);

            Control selector = Selector(hiPro2);
            ComboBox versions = Find<ComboBox>(selector, "selectedVersionComboBox");
            Button upgrade = Find<Button>(selector, "buttonUpgrade");
            Assert.True(selector.Visible);
            Assert.Equal(StringResources.strSelectFirmware, FirmwareHeading);
            Assert.Equal(2, versions.Items.Count);
            Assert.Equal(newest, versions.Text);
            Assert.True(upgrade.Enabled);

            // Choosing the version the box already has disables Upgrade.
            versions.SelectedIndex = versions.FindStringExact(old);
            Assert.False(upgrade.Enabled);
        }

        [Theory]
        [InlineData(HiPro2Box, ".ot1", "2.0.5", "2.1.0", true)]
        [InlineData(LegacyBox, ".hex", "3.1", "3.2", false)]
        public void Upgrade_FlashesTheNewestFirmwareAndReadsItBack(string box, string extension, string old, string newest, bool hiPro2)
        {
            OpenFirmwarePage(box, extension, old, newest);
            // The heading reads in progress once Click returns. The bar's value is collected on
            // every poll until the success heading appears.
            Click("buttonUpgrade", Selector(hiPro2));

            Assert.Equal(StringResources.strFirmwareUpgradeInProgress, FirmwareHeading);
            ProgressBar bar = Page<ProgressBar>("progressBarUpgrade");
            HashSet<int> progress = new HashSet<int>();
            WaitFor(() =>
            {
                progress.Add(bar.Value);
                return FirmwareHeading == StringResources.strFirmwareUpdateSucces;
            });
            // More than 5 distinct values show the bar advanced in steps. The maximum is 100 for
            // HI-PRO 2 and 510 for the legacy box.
            Assert.True(progress.Count > 5, "the progress bar moved");
            Assert.Equal(hiPro2 ? 100 : 510, bar.Maximum);

            Assert.Equal(StringResources.strConfigurationFinish, Page<Label>("label2").Text);
            Assert.Equal(newest, Find<TextBox>(Selector(hiPro2), "currentVersionTextBox").Text);
            // The box state now carries the new version, and back on the device page the shown
            // firmware version is the new one too.
            Assert.Contains("version=" + newest, File.ReadAllText(stateFile));
            Assert.True(Page<Button>("finishButton").Enabled);

            Click("previousButton");
            Assert.Equal(newest, DeviceText("firmwareVersion"));
        }

        [Fact]
        public void Upgrade_DowngradeIsAskedAndNoStartsNothing()
        {
            Box(HiPro2Box, "2.1.0");
            FirmwareFile("old.ot1", "2.0.5");
            FirmwareFile("new.ot1", "2.1.0");
            OpenWizard();
            Click("nextButton");
            ComboBox versions = Find<ComboBox>(Selector(true), "selectedVersionComboBox");
            versions.SelectedIndex = versions.FindStringExact("2.0.5");

            string asked = null;
            // The downgrade question is modal, so Click does not return until it closes. This
            // Forms timer ticks on the UI thread inside that dialog's message loop. It records the
            // caption of the open form that is not the wizard and answers No by setting its
            // DialogResult, which closes a modal form.
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form != wizard)
                    {
                        asked = form.Text;
                        form.DialogResult = DialogResult.No;
                        break;
                    }
                }
            };
            answer.Start();
            Click("buttonUpgrade", Selector(true));
            // Stopped once Click returns, so no later tick touches other forms.
            answer.Stop();

            Assert.Equal(StringResources.strFirmwareDowngradeCaption, asked);
            // Answering No leaves the box at 2.1.0, and the page reports it as up to date.
            Assert.Equal(StringResources.strFirmwareUptodate, FirmwareHeading);
            Assert.Contains("version=2.1.0", File.ReadAllText(stateFile));
        }

        [Fact]
        public void Upgrade_FailsWhenTheBootLoaderDoesNotAnswerAndOffersARetry()
        {
            // With bootloader=no the flash is expected to fail. The heading turns red and says
            // failed, Close is enabled and Upgrade is offered again, while the box keeps 2.0.5.
            Box(HiPro2Box.Replace("bootloader=yes", "bootloader=no"), "2.0.5");
            FirmwareFile("new.ot1", "2.1.0");
            OpenWizard();
            Click("nextButton");
            Click("buttonUpgrade", Selector(true));

            WaitFor(() => FirmwareHeading == StringResources.strFirmwareUpdateFailed);
            Assert.Equal(Color.Red, Find<Label>(Page<FwUpgradeStatusForm>("fwUpgradeStatusForm"), "headingLabel").ForeColor);
            Assert.True(Page<Button>("closeButton").Enabled);
            Assert.True(Selector(true).Visible);
            Assert.True(Find<Button>(Selector(true), "buttonUpgrade").Enabled);
            Assert.Contains("version=2.0.5", File.ReadAllText(stateFile));
        }

        [Fact]
        public void FirmwarePage_NoNewerFileIsUpToDate()
        {
            // The only file has the box's own version, so there is nothing to install and Finish
            // is enabled at once.
            Box(HiPro2Box, "2.1.0");
            FirmwareFile("current.ot1", "2.1.0");
            OpenWizard();
            Click("nextButton");

            Assert.Equal(StringResources.strFirmwareUptodate, FirmwareHeading);
            Assert.False(Find<Button>(Selector(true), "buttonUpgrade").Enabled);
            Assert.True(Page<Button>("finishButton").Enabled);
        }
    }
}
