/*
 * Returns license entries to add to the app's license list.
 */
using System.Collections.Generic;
using CyveTix.App.Models;

namespace CyveTix.App.Interfaces
{
	public interface ILicensesHandler
	{
        List<LicenseInfoItem> ExtendLicenses();
	}
}
