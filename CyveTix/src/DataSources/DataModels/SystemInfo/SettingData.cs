/*
 * Holds one named setting with up to two values, each a SettingValueData that wraps a list of
 * strings under results.
 */
using System.Collections.Generic;

namespace CyveTix.DataSources.DataModels.SystemInfo
{
    public class SettingData
    {
        public string SettingName { get; set; }

        public SettingValueData SettingValue1 { get; set; }

        public SettingValueData SettingValue2 { get; set; }
    }

    public class SettingValueData
    {
        public List<string> results { get; set; }
    }

}
