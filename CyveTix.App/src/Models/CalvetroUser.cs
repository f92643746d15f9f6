/*
 * Holds a user's name, title, image, user name, server name and resource id as plain settable
 * properties, plus an event that tells listeners the image was replaced.
 */
using System;

namespace CyveTix.App.Models
{
    public class CalvetroUser
    {
        public string Name
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public Xamarin.Forms.ImageSource Image
        {
            get;
            set;
        }

        public event EventHandler ImageChanged;

        public string UserName
        {
            get;
            set;
        }
        public string ServerName
        {
            get;
            set;
        }
        public int ResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Sets Image first and then raises ImageChanged with null event args. Assigning Image
        /// directly raises nothing, so listeners only hear about images changed through this
        /// method.
        /// </summary>
        public void ChangeUserImage(Xamarin.Forms.ImageSource img)
        {
            Image = img;
            ImageChanged?.Invoke(this, null);
        }
    }
}
