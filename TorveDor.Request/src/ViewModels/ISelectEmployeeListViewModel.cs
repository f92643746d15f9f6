/*
 * Contract for an employee selection list view model: it exposes read-write Properties and Action,
 * and raises Done with SelectEmployeeListEventArgs.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Color = System.Drawing.Color;
using CyveTix.DataSources;
using TorveDor.Request.DataSources;
using TorveDor.Request.Models;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;

namespace TorveDor.Request.ViewModels
{
    public interface ISelectEmployeeListViewModel
    {
        event EventHandler<SelectEmployeeListEventArgs> Done;
        List<IRequestProperty> Properties { get; set; }
        string Action { get; set; }
    }
}
