// Stand-in for the HI-PRO 2 firmware update library hipro2_update: the FTDI USB chip of the box,
// its STM32 boot loader and the reader of .ot1 firmware files. It flashes the simulated box in the
// HIPRO_DEVICE state file (see HiProDevice). Firmware files: first line version=X.Y.Z, then the image.
using System;
using HINet4;

namespace hipro2_update
{
    /// <summary>
    /// One FTDI device found by a scan.
    /// </summary>
    public class FTDI_scan_result
    {
    }

    public class FTDI_control
    {
        public bool IsOpen { get; private set; }

        /// <summary>
        /// The FTDI chip is on a connected HI-PRO 2 (USB manufacturer Oto).
        /// </summary>
        public FTDI_scan_result[] Scan()
        {
            if (USB.GetManufacturer().Contains("Oto"))
                return new FTDI_scan_result[] { new FTDI_scan_result() };
            return new FTDI_scan_result[0];
        }

        /// <summary>
        /// Returns true when the port could not be opened.
        /// </summary>
        public bool Open(FTDI_scan_result device)
        {
            IsOpen = HiProDevice.Connected;
            return !IsOpen;
        }

        public void close()
        {
            IsOpen = false;
        }
    }

    public class STM32_bootloader
    {
        public delegate void progressBar_event_type(int procents, String Comments);

        private progressBar_event_type progress;

        /// <summary>
        /// True when the boot loader answered on the open port (state key bootloader=yes).
        /// </summary>
        public bool bootloader_mode;

        public STM32_bootloader(FTDI_control port, progressBar_event_type progress)
        {
            this.progress = progress;
            bootloader_mode = port.IsOpen && HiProDevice.BootloaderAnswers;
        }

        /// <summary>
        /// Flashes the image with progress 0 to 100. Returns true when it failed.
        /// </summary>
        public bool Download_flash_block(Jaltatec_firmware_file_info fileInfo, Flash_mirror_class flash, bool verify)
        {
            return HiProDevice.Flash(fileInfo.Version, 0, 100, (value, text) => progress(value, text));
        }
    }

    public class Jaltatec_firmware_file_info
    {
        public string Version;
        public bool Valid_file;
    }

    /// <summary>
    /// The image of a firmware file, as it is to stand in the box's flash.
    /// </summary>
    public class Flash_mirror_class
    {
    }

    public class Jaltatec_firmware_cl
    {
        /// <summary>
        /// Reads an .ot1 file. Returns true when the file could not be read.
        /// </summary>
        public bool read_flash_content(string file, out Jaltatec_firmware_file_info fileInfo, out Flash_mirror_class flashContent)
        {
            fileInfo = new Jaltatec_firmware_file_info();
            flashContent = new Flash_mirror_class();
            try
            {
                fileInfo.Version = HiProDevice.ReadFirmwareVersion(file);
            }
            catch (Exception)
            {
                return true;
            }
            fileInfo.Valid_file = HiProDevice.ValidVersion(fileInfo.Version);
            return false;
        }
    }
}
