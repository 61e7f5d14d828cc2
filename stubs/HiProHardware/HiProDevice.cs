// Stand-in support: the one simulated HI-PRO box that the hardware stand-ins in this folder share.
// The box is a plain text state file of key=value lines whose path is in the environment variable
// HIPRO_DEVICE; unset or no file means no box is connected. The file is read on every call, so a
// box can be plugged in or changed while the program runs.
using System;
using System.Collections.Generic;
using System.IO;

namespace HINet4
{
    internal static class HiProDevice
    {
        private static string StatePath
        {
            get { return Environment.GetEnvironmentVariable("HIPRO_DEVICE"); }
        }

        internal static bool Connected
        {
            get { return !string.IsNullOrEmpty(StatePath) && File.Exists(StatePath); }
        }

        /// <summary>
        /// The value of key in the state file, or "" when the key or the box is missing.
        /// </summary>
        internal static string Get(string key)
        {
            if (Connected)
            {
                foreach (string line in File.ReadAllLines(StatePath))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && line.Substring(0, equals).Trim() == key)
                        return line.Substring(equals + 1).Trim();
                }
            }
            return "";
        }

        internal static void Set(string key, string value)
        {
            List<string> lines = new List<string>(File.ReadAllLines(StatePath));
            lines.RemoveAll(line => line.Split('=')[0].Trim() == key);
            lines.Add(key + "=" + value);
            File.WriteAllLines(StatePath, lines);
        }

        internal static bool BootloaderAnswers
        {
            get { return Connected && Get("bootloader") == "yes"; }
        }

        /// <summary>
        /// The version of a stand-in firmware file, whose first line is version=X.Y.Z (the rest is
        /// the image): "" when the first line has none. Throws when the file cannot be read.
        /// </summary>
        internal static string ReadFirmwareVersion(string file)
        {
            string[] lines = File.ReadAllLines(file);
            if (lines.Length > 0 && lines[0].StartsWith("version="))
                return lines[0].Substring("version=".Length).Trim();
            return "";
        }

        internal static bool ValidVersion(string version)
        {
            Version parsed;
            return Version.TryParse(version, out parsed);
        }

        /// <summary>
        /// Flashes the box in 20 blocks, reporting progress from first to last, and stores the new
        /// version in the state file. Returns true when it failed.
        /// </summary>
        internal static bool Flash(string version, int first, int last, Action<int, string> progress)
        {
            if (!BootloaderAnswers)
                return true;
            const int blocks = 20;
            for (int block = 0; block <= blocks; block++)
            {
                progress(first + (last - first) * block / blocks, string.Format("Writing block {0} of {1}", block, blocks));
                System.Threading.Thread.Sleep(25);
            }
            Set("version", version);
            return false;
        }
    }
}
