using System;
using System.Collections.Generic;
using System.Linq;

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
            return this.Select(prop).Concat(new[] { new Version("0.0.0") }).Max();
        }
    }
}
