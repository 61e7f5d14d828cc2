using System.Windows.Forms;

namespace HiPro2Configuration
{
    /// <summary>
    /// Base of the wizard pages. The wizard shows the page, calls Activate and enables its buttons
    /// from the properties below.
    /// </summary>
    public class WizardBase : UserControl
    {
        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual bool PreviousEnabled
        {
            get { return false; }
        }

        public virtual bool NextEnabled
        {
            get { return false; }
        }

        public virtual bool FinishEnabled
        {
            get { return false; }
        }

        public virtual bool CloseEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Asked by the Finish button; true lets the program close.
        /// </summary>
        public virtual bool Finish()
        {
            return true;
        }

        /// <summary>
        /// Asked when the window is closed other than by Finish or Close; true lets it close.
        /// </summary>
        public virtual bool Cancel()
        {
            return true;
        }
    }
}
