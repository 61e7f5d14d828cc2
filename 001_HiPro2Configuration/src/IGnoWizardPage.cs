using System;

namespace HiPro2Configuration
{
    /// <summary>
    /// A wizard page that tells the wizard when its buttons must be enabled anew.
    /// </summary>
    public interface IGnoWizardPage
    {
        event EventHandler BtnEnableChanged;
    }
}
