namespace HiPro2Configuration
{
    partial class HiProFirmwareSelect
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HiProFirmwareSelect));
            this.firmwareGroupBox = new System.Windows.Forms.GroupBox();
            this.buttonUpgrade = new System.Windows.Forms.Button();
            this.currentVersionTextBox = new System.Windows.Forms.TextBox();
            this.selectedVersionComboBox = new System.Windows.Forms.ComboBox();
            this.selectedFirmwareLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.firmwareGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // firmwareGroupBox
            // 
            this.firmwareGroupBox.Controls.Add(this.buttonUpgrade);
            this.firmwareGroupBox.Controls.Add(this.currentVersionTextBox);
            this.firmwareGroupBox.Controls.Add(this.selectedVersionComboBox);
            this.firmwareGroupBox.Controls.Add(this.selectedFirmwareLabel);
            this.firmwareGroupBox.Controls.Add(this.versionLabel);
            resources.ApplyResources(this.firmwareGroupBox, "firmwareGroupBox");
            this.firmwareGroupBox.Name = "firmwareGroupBox";
            this.firmwareGroupBox.TabStop = false;
            // 
            // buttonUpgrade
            // 
            this.buttonUpgrade.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
            this.buttonUpgrade.Name = "buttonUpgrade";
            this.buttonUpgrade.UseVisualStyleBackColor = true;
            this.buttonUpgrade.Click += new System.EventHandler(this.buttonUpgrade_Click);
            // 
            // currentVersionTextBox
            // 
            resources.ApplyResources(this.currentVersionTextBox, "currentVersionTextBox");
            this.currentVersionTextBox.Name = "currentVersionTextBox";
            this.currentVersionTextBox.ReadOnly = true;
            // 
            // selectedVersionComboBox
            // 
            this.selectedVersionComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.selectedVersionComboBox, "selectedVersionComboBox");
            this.selectedVersionComboBox.Name = "selectedVersionComboBox";
            this.selectedVersionComboBox.SelectedIndexChanged += new System.EventHandler(this.selectedVersionComboBox_SelectedIndexChanged);
            // 
            // selectedFirmwareLabel
            // 
            resources.ApplyResources(this.selectedFirmwareLabel, "selectedFirmwareLabel");
            this.selectedFirmwareLabel.Name = "selectedFirmwareLabel";
            // 
            // versionLabel
            // 
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            // 
            // HiProFirmwareSelect
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.firmwareGroupBox);
            this.Name = "HiProFirmwareSelect";
            this.firmwareGroupBox.ResumeLayout(false);
            this.firmwareGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox firmwareGroupBox;
        private System.Windows.Forms.TextBox currentVersionTextBox;
        private System.Windows.Forms.ComboBox selectedVersionComboBox;
        private System.Windows.Forms.Label selectedFirmwareLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Button buttonUpgrade;
    }
}
