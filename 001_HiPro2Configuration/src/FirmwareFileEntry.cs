/*
 * Holds one firmware file as read by its upgrader, keeping the parsed file info and the flash
 * image together. The properties hand these out unchanged, and Version reads through to the file
 * info.
 */
using hipro2_update;

namespace HiPro2Configuration
{
    /// <summary>
    /// A HI-PRO 2 firmware file as read by its upgrader.
    /// </summary>
    public class FirmwareFileEntry
    {
        private Jaltatec_firmware_cl upgrader;
        private Jaltatec_firmware_file_info firmwareFileInfo;
        private Flash_mirror_class firmwareFlash;

        public FirmwareFileEntry(Jaltatec_firmware_cl upgrader, Jaltatec_firmware_file_info firmwareFileInfo, Flash_mirror_class firmwareFlash)
        {
            this.upgrader = upgrader;
            this.firmwareFileInfo = firmwareFileInfo;
            this.firmwareFlash = firmwareFlash;
        }

        public string Version
        {
            // Read from the file info on each call rather than copied at construction, so it
            // reflects that object's current Version.
            get { return firmwareFileInfo.Version; }
        }

        public FirmwareFileEntry Self
        {
            // Returns the entry itself, so the member name Self yields the whole object.
            get { return this; }
        }

        public Jaltatec_firmware_file_info FirmwareFileInfo
        {
            get { return firmwareFileInfo; }
        }

        public Flash_mirror_class FirmwareFlash
        {
            get { return firmwareFlash; }
        }
    }
}
