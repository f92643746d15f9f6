using System;
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Request.HourEntry.ViewModels
{
    /// <summary>
    /// The HourEntryMiniCardParameter is used as a navigation parameter for the NavigateToHourEntryMiniCard method.
    /// </summary>
	public class HourEntryMiniCardParameter
	{
        /// <summary>
        /// The Request ID is required. This cannot be changed using the hour entry. Use a standard request card in stead.
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// Is this a non project hour type of request.
        /// </summary>
        public bool IsNonProjectHour { get; set; }

        /// <summary>
        /// Control where the hourentry minicard goes back to after closing the popup.
        /// No parameter will set the back to be the previous view. 
        /// A null parameter will set the back to be the most basic, empty screen. This allows one to set custom backgrounds.
        /// Setting a specific ViewModel will make the back go to this screen. Make sure the ViewModel has a view with its IoC registration.
        /// </summary>
        public BaseViewModel BackTo { get; set; }
	}
}
