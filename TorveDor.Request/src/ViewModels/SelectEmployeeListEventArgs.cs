/*
 * Bundles a chosen actor cell, its request properties and an action string into one value-type
 * event payload.
 */
using System.Collections.Generic;

using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Models;

namespace TorveDor.Request.ViewModels
{
	public struct SelectEmployeeListEventArgs
	{
		public ActorCellModel Cell { get; set; }
		public List<IRequestProperty> Properties { get; set; }
		public string Action { get; set; }
	}
}
