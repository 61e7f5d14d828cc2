/*
 * Main wizard window that keeps the two pages in an ordered list and shows one at a time, with
 * currentPage as the index. Each move deactivates and hides the old page, shows and activates the
 * new one, and refreshes the four buttons from its properties. Pages trigger the same refresh
 * through BtnEnableChanged. Closing asks the current page first, unless Finish or Close started
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace HiPro2Configuration
{
    /// <summary>
    /// The main window: a wizard that shows the device page, then the firmware page.
    /// </summary>
    public class HiPro2ConfigurationWizardForm : Form
    {
        private Label headingLabel;
        private DeviceScanPage deviceScanPage;
        private FwUpgradeStatusForm fwUpgradeStatusForm;
        private Button previousButton;
        private Button nextButton;
        private Button finishButton;
        private Button closeButton;
        private List<WizardBase> pages = new List<WizardBase>();
        /// <summary>
        /// -1 means no page is shown yet; ShowPage checks this so that the first call, from OnLoad,
        /// deactivates nothing.
        /// </summary>
        private int currentPage = -1;
        // Set when Finish or Close ends the program, so that closing does not ask the page.
        private bool closeRequested = false;

        public HiPro2ConfigurationWizardForm()
        {
            InitializeComponent();

            // The order of adding is the order Previous and Next walk: index 0 is the device page,
            // 1 the firmware page.
            pages.Add(deviceScanPage);
            pages.Add(fwUpgradeStatusForm);
            foreach (WizardBase page in pages)
                ((IGnoWizardPage)page).BtnEnableChanged += new EventHandler(page_BtnEnableChanged);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowPage(0);
        }

        /// <summary>
        /// Deactivates and hides the current page, then shows and activates the page at index.
        /// </summary>
        private void ShowPage(int index)
        {
            if (currentPage >= 0)
            {
                pages[currentPage].Deactivate();
                pages[currentPage].Visible = false;
            }
            currentPage = index;
            headingLabel.Text = pages[currentPage].Text;
            pages[currentPage].Visible = true;
            // Activate runs after the page is visible, and UpdateButtons after Activate, so the
            // buttons reflect the state the page set while activating.
            pages[currentPage].Activate();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            WizardBase page = pages[currentPage];
            previousButton.Enabled = page.PreviousEnabled;
            nextButton.Enabled = page.NextEnabled;
            finishButton.Enabled = page.FinishEnabled;
            closeButton.Enabled = page.CloseEnabled;
        }

        private void page_BtnEnableChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            // No range check: the current page must disable Previous on the first page and Next on
            // the last.
            ShowPage(currentPage - 1);
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            ShowPage(currentPage + 1);
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            // A false from Finish keeps the window open.
            if (pages[currentPage].Finish())
            {
                closeRequested = true;
                Close();
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            closeRequested = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A close from the title bar or the system asks the page's Cancel, and a false cancels
            // it; after Finish or Close the flag skips that question.
            if (!closeRequested && !pages[currentPage].Cancel())
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HiPro2ConfigurationWizardForm));
            this.headingLabel = new System.Windows.Forms.Label();
            this.deviceScanPage = new HiPro2Configuration.DeviceScanPage();
            this.fwUpgradeStatusForm = new HiPro2Configuration.FwUpgradeStatusForm();
            this.previousButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // headingLabel
            // 
            resources.ApplyResources(this.headingLabel, "headingLabel");
            this.headingLabel.Name = "headingLabel";
            // 
            // deviceScanPage
            // 
            resources.ApplyResources(this.deviceScanPage, "deviceScanPage");
            this.deviceScanPage.Name = "deviceScanPage";
            // 
            // fwUpgradeStatusForm
            // 
            resources.ApplyResources(this.fwUpgradeStatusForm, "fwUpgradeStatusForm");
            this.fwUpgradeStatusForm.Name = "fwUpgradeStatusForm";
            // 
            // previousButton
            // 
            resources.ApplyResources(this.previousButton, "previousButton");
            this.previousButton.Name = "previousButton";
            this.previousButton.UseVisualStyleBackColor = true;
            this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
            // 
            // nextButton
            // 
            resources.ApplyResources(this.nextButton, "nextButton");
            this.nextButton.Name = "nextButton";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // finishButton
            // 
            resources.ApplyResources(this.finishButton, "finishButton");
            this.finishButton.Name = "finishButton";
            this.finishButton.UseVisualStyleBackColor = true;
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // HiPro2ConfigurationWizardForm
            // 
            this.Controls.Add(this.headingLabel);
            this.Controls.Add(this.deviceScanPage);
            this.Controls.Add(this.fwUpgradeStatusForm);
            this.Controls.Add(this.previousButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.closeButton);
            resources.ApplyResources(this, "$this");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "HiPro2ConfigurationWizardForm";
            this.ResumeLayout(false);
        }
    }
}
