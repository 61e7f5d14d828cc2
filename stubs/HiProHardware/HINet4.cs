// Stand-in for the HI-PRO driver library HINet4 (HiProDll and USB), which talks to the real box.
// Each call answers from the simulated box in the HIPRO_DEVICE state file (see HiProDevice).
using System;
using System.Collections.Generic;
using System.Text;

namespace HINet4
{
    public static class USB
    {
        /// <summary>
        /// The USB manufacturer strings of the connected boxes (state key usb, comma separated).
        /// </summary>
        public static List<string> GetManufacturer()
        {
            List<string> manufacturers = new List<string>();
            foreach (string name in HiProDevice.Get("usb").Split(','))
            {
                if (name.Trim() != "")
                    manufacturers.Add(name.Trim());
            }
            return manufacturers;
        }
    }

    public static class HiProDll
    {
        private static bool loggedIn;

        public static bool LockComPort()
        {
            return true;
        }

        public static void UnLockComPort()
        {
        }

        public static bool Login(IntPtr handle)
        {
            loggedIn = HiProDevice.Connected;
            return loggedIn;
        }

        public static bool LoggedIn(IntPtr handle)
        {
            return loggedIn && HiProDevice.Connected;
        }

        public static void Logout()
        {
            loggedIn = false;
        }

        /// <summary>
        /// state is true when the logged-in box is a HI-PRO 2.
        /// </summary>
        public static bool GetDeviceType(ref bool state)
        {
            state = USB.GetManufacturer().Contains("Oto");
            return LoggedIn(IntPtr.Zero);
        }

        /// <summary>
        /// The COM settings (state key com), for example COM3,9600.
        /// </summary>
        public static bool GetComSettings(StringBuilder comSettings)
        {
            Fill(comSettings, HiProDevice.Get("com"));
            return comSettings.Length > 0 && LoggedIn(IntPtr.Zero);
        }

        public static bool GetSystemID(StringBuilder name, StringBuilder manufactureDate, StringBuilder version, StringBuilder serialNumber, StringBuilder extra)
        {
            Fill(name, HiProDevice.Get("systemid"));
            Fill(manufactureDate, HiProDevice.Get("date"));
            Fill(version, HiProDevice.Get("version"));
            Fill(serialNumber, HiProDevice.Get("serial"));
            Fill(extra, "");
            return LoggedIn(IntPtr.Zero);
        }

        public static bool GetExtendedSystemID(StringBuilder version, StringBuilder buildTime, ref int idLow, ref int id, ref int idHigh, StringBuilder copyright)
        {
            Fill(version, HiProDevice.Get("version"));
            Fill(buildTime, HiProDevice.Get("date"));
            Fill(copyright, "");
            return LoggedIn(IntPtr.Zero);
        }

        public static bool GetExtendedSN(StringBuilder serialNumber)
        {
            Fill(serialNumber, HiProDevice.Get("serial"));
            return LoggedIn(IntPtr.Zero);
        }

        /// <summary>
        /// The self-test status bytes (state key selftest, hex bytes), five for the HI-PRO 2.
        /// </summary>
        public static bool GetExtendedSelfTestStatus(byte[] status)
        {
            return ReadStatus(status, 5);
        }

        public static bool GetSelfTestStatus(byte[] status)
        {
            return ReadStatus(status, 3);
        }

        private static bool ReadStatus(byte[] status, int count)
        {
            string[] bytes = HiProDevice.Get("selftest").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < count; i++)
                status[i] = i < bytes.Length ? Convert.ToByte(bytes[i], 16) : (byte)0;
            return LoggedIn(IntPtr.Zero);
        }

        private static void Fill(StringBuilder buffer, string value)
        {
            buffer.Length = 0;
            buffer.Append(value);
        }
    }
}
