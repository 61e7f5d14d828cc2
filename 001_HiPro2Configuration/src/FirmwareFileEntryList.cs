using System;
using System.Collections.Generic;

namespace HiPro2Configuration
{
    /// <summary>
    /// Utility class
    /// </summary>
    public class FirmwareFileEntryList : List<FirmwareFileEntry>
    {
        /// <summary>
        /// Returns the largest version that prop selects across all entries; an empty list yields
        /// 0.0.0.
        /// </summary>
        public Version GetNewestVersion(Func<FirmwareFileEntry, Version> prop)
        {
            Version newest_version = new Version("0.0.0");
            foreach (FirmwareFileEntry firmwareFileRecord in this)
            {
                // On equal versions the current newest is kept.
                newest_version = (newest_version > prop(firmwareFileRecord)) ? newest_version : prop(firmwareFileRecord);
            }

            return newest_version;
        }
    }
}
