/*
 * Picks the highest version among the listed legacy firmware entries, reading each entry's version
 * through a caller-supplied selector.
 */
using hipro_update;
using System;
using System.Collections.Generic;

namespace HiPro2Configuration
{
    /// <summary>
    /// Utility class
    /// </summary>
    public class HiProLegacyFirmwareFileEntryList : List<HiProLegacyFirmwareFileEntry>
    {
        public Version GetNewestVersion(Func<HiProLegacyFirmwareFileEntry, Version> prop)
        {
            // An empty list therefore yields 0.0.0.
            Version newest_version = new Version("0.0.0");
            foreach (HiProLegacyFirmwareFileEntry firmwareFileRecord in this)
            {
                // Version compares fields numerically, so 1.10.0 beats 1.2.0.
                newest_version = (newest_version > prop(firmwareFileRecord)) ? newest_version : prop(firmwareFileRecord);
            }

            return newest_version;
        }
    }
}
