// Stand-in for the firmware update library hipro_update of the older HI-PRO boxes and their .hex
// files. It flashes the simulated box in the HIPRO_DEVICE state file (see HiProDevice). Firmware
// files: first line version=X.Y.Z, then the image.
using System;
using HINet4;

namespace hipro_update
{
    public class HiProLegacyFirmwareFileEntry
    {
        public HiProLegacyFirmwareFileEntry(string file)
        {
            try
            {
                firmwareVersion = HiProDevice.ReadFirmwareVersion(file);
            }
            catch (Exception)
            {
                firmwareVersion = "";
            }
        }

        private string firmwareVersion;

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
        }

        public bool ValidFileEntry
        {
            get { return HiProDevice.ValidVersion(firmwareVersion); }
        }

        public HiProLegacyFirmwareFileEntry Self
        {
            get { return this; }
        }
    }

    public class Hipro_upd
    {
        public delegate void progressBar_event_type(int procents, String Comments);

        private progressBar_event_type progress;

        public Hipro_upd(IntPtr handle, progressBar_event_type progress)
        {
            this.progress = progress;
        }

        /// <summary>
        /// Flashes the file with progress 148 to 510. Returns true when it failed.
        /// </summary>
        public bool StartFirmwareUpgrade(HiProLegacyFirmwareFileEntry firmwareEntry)
        {
            return HiProDevice.Flash(firmwareEntry.FirmwareVersion, 148, 510, (value, text) => progress(value, text));
        }
    }
}
