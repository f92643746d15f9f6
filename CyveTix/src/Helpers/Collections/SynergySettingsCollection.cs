/*
 * Settings collection keyed by each item's Name; adding a second item with an existing Name
 * throws.
 */
using System.Collections.ObjectModel;
using CyveTix.Models;

namespace CyveTix.Helpers.Collections
{
	public class SynergySettingsCollection : KeyedCollection<string, SynergySetting>
	{
		protected override string GetKeyForItem(SynergySetting item)
		{
			return item.Name;
		}
	}
}
