/*
 * Holds an entity Guid and the view model to return to.
 */
using System;

namespace CyveTix.App.Models.Chat
{
    public class AddEntityNavigationParameter
    {
        public Guid Id { get; set; }
        public ViewModels.BaseClasses.BaseViewModel ReturnToViewModel { get; set; }
    }
}
