/*
 * Wraps one setting value as a list of result strings.
 */
using System.Collections.Generic;

namespace CyveTix.Synergy.DataModels
{
    public class SettingValueData
    {
		public List<string> results { get; set; }
	}
}
