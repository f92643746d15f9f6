/*
 * Exposes one employee list entry's name, job title and id to a list cell, and manages the cell's
 * image. Each time the cell appears, it shows the cached image if there is one. Otherwise it shows
 * the default image while a background load by employee id runs. A non-null result is cached and
 * applied on the main thread.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Employee.Controls.CellViews;
using TorveDor.Employee.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorveDor.Employee.Controls.CellModels
{
	public class EmployeeListCellModel : BaseCellModel<EmployeeListCell>
	{
		readonly EmployeeListItem _employeeListItem;
		readonly ImageSource _defaultImage;

		ImageSource? _loadedImage;

		public EmployeeListCellModel(EmployeeListItem employeeListItem)
		{
			_employeeListItem = employeeListItem;
			FullName = employeeListItem.Name;
			JobTitle = employeeListItem.JobTitle;
			Id = employeeListItem.Id;
			_defaultImage = ImageLoader.DefaultEmployeeImage();
		}

		public string AnalyticsRoleDescription { get; set; }
		public string FullName { get; set; }
		public string JobTitle { get; set; }
		public int Id { get; set; }
		public ImageSource EmployeeImage { get; set; }

		void LoadImage(EmployeeListItem item)
		{
			Task.Run(async () =>
			{
				var image = await ImageLoader.LoadEmployeeImageAsync(item.Id);
				// A null result leaves the default image in place and caches nothing, so the next
				// appearance tries the load again.
				if (image is not null)
				{
					_loadedImage = image;
					Device.BeginInvokeOnMainThread(() =>
					{
						EmployeeImage = _loadedImage;
					});
				}
			}).ConfigureAwait(false);
		}

		public override void OnCellAppearing()
		{
			base.OnCellAppearing();
			if (_loadedImage is not null)
			{
				EmployeeImage = _loadedImage;
			}
			else
			{
				EmployeeImage = _defaultImage;

				LoadImage(_employeeListItem);
			}
		}
	}
}
