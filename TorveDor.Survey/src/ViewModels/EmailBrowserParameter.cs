/*
 * Carries the addresses a browser lists and the handler it invokes with the tapped one.
 */
using TorveDor.Survey.Models;
using System;
using System.Collections.Generic;

namespace TorveDor.Survey.ViewModels
{
    public class EmailBrowserParameter
    {
        public List<EmailAddress> EmailAddresses { get; set; }

        public EventHandler<EmailAddress> EmailSelected;
    }
}
