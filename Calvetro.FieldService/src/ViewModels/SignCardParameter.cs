/*
 * Holds lists of email addresses, names and job details plus an account name and an account
 * contact name, with no behaviour of its own.
 */
using System.Collections.Generic;
namespace Calvetro.FieldService.ViewModels
{
	public class SignCardParameter
	{
		public List<string> EmailAddresses { get; set; }
		public List<string> Names { get; set; }
		public List<string> JobDetails { get; set; }
		public string AccountName { get; set; }
		public string AccountContactName { get; set; }
	}
}
