/*
 * Fetches and records delivery-note signings and evaluation scores, choosing between a remote REST
 * service and a local SQL database. Most public methods read the "FieldServiceLocal" setting and
 * the Xamarin.Essentials connectivity state. When that setting is off and the device has internet,
 * they build nested JSON InputMessage objects and post them. Otherwise they read from or write to
 * local tables. An offline signing stores a DBSignData row and adds Status.ToBeSigned to each
 * linked main card, and GetSignListFromDatabase and IsSigned both read that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;

using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.Models;
using TorveDor.Survey.DataModels;
using TorveDor.Survey.Models;

namespace Calvetro.FieldService.Repositories
{
	public class SignRepository : BaseRepository, ISignRepository
	{
		IFieldServiceDataSoure _dataSource;

		ISettings _settings;

		ISqlDataSource _sqlDataSource;

		IBinaryDataSource _binaryDataSource;

		/// <summary>
		/// When true, DoNewSigning and UpdateEvaluationScore try the server even if
		/// FieldServiceLocal is on, though they still need internet. GetSignList, GetEmailAddresses
		/// and GetSignDocument ignore it.
		/// </summary>
		public bool IgnoreOnline { get; set; }

		public SignRepository(IFieldServiceDataSoure fieldServiceDataSoure, ISettings settings, ISqlDataSource sqlDataSource, IBinaryDataSource binaryDataSource)
		{
			_binaryDataSource = binaryDataSource;

			_sqlDataSource = sqlDataSource;

			_settings = settings;

			_dataSource = fieldServiceDataSoure;
		}

		/// <summary>
		/// Pairs the two returned lists by index, so EmailAddresses[i] is given FullNames[i]. Local
		/// mode, no internet or a null response all give an empty list.
		/// </summary>
		public async Task<List<EmailAddress>> GetEmailAddresses(List<string> jobDetailIDs)
		{
			List<EmailAddress> emailAddresses = new List<EmailAddress>();
			bool online = !_settings.GetBoolValue("FieldServiceLocal");
			if (online && Connectivity.NetworkAccess == NetworkAccess.Internet)
			{

				JObject inputMessage = new JObject();
				JObject outerInputMessage = new JObject();
				JObject innerMessage = new JObject();
				// Example: IDs ["a","b"] produce
				// {"InputMessage":{"JobDetailIDs":{"results":["a","b"]}}}.
				innerMessage.Add("results", new JArray(jobDetailIDs.ToArray()));
				outerInputMessage.Add("JobDetailIDs", innerMessage);
				inputMessage.Add("InputMessage", outerInputMessage);
				var returnValue = await _dataSource
					.ActionPostAsync<SVEMailAddresses>("/services/calvetro.action.rest.svc/GetSignEmailAddresses_Process", inputMessage.ToString(), CancellationTokenSource.Token);

				if (returnValue != null)
				{
					for (int i = 0; i < returnValue.EmailAddresses.Count; i++)
						emailAddresses.Add(new EmailAddress() { Email = returnValue.EmailAddresses[i], Name = returnValue.FullNames[i] });

				}


			}
			return emailAddresses;
		}

		/// <summary>
		/// A null server result gives an empty list; it does not fall back to the database.
		/// </summary>
		public async Task<List<SignListItem>> GetSignList(string accountID)
		{
			List<SignListItem> items = new List<SignListItem>();
			bool online = !_settings.GetBoolValue("FieldServiceLocal");
			if (online && Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// Single quotes in accountID are doubled so the value stays inside the guid'...'
				// literal, e.g. O'x becomes O''x.
				var result = await _dataSource.GetListAsync<SVSignListItem>("/services/calvetro.entity.rest.svc/SMSSigningList?$filter=CustomerID eq guid'" + accountID?.Replace("'", "''") + "'", CancellationTokenSource.Token);
				if (result != null)
					foreach (var item in result.ToArray())
						items.Add(new SignListItem(item));
			}
			else
			{
				items = await GetSignListFromDatabase(accountID);
			}
			return items;
		}
		/// <summary>
		/// Online with internet, the signature image is uploaded under messageID before
		/// SignJob_Process is posted, and the post refers to it as SignatureMessageID. A failed
		/// upload returns before the post. In local mode, or online without internet, the signing
		/// is saved locally instead.
		/// </summary>
		public async Task<RepositoryResult<bool>> DoNewSigning(List<string> jobDetails, Guid messageID, string additionalRemarks, string email, string fullName, string accountName, byte[] image)
		{
			if (!string.IsNullOrWhiteSpace(additionalRemarks))
				additionalRemarks = additionalRemarks.Replace("\r", "\r\n");
			RepositoryResult<bool> returnValue = new RepositoryResult<bool>();
			JObject inputMessage = new JObject();
			JObject outerInputMessage = new JObject();
			JObject innerMessage = new JObject();
			innerMessage.Add("results", new JArray(jobDetails.ToArray()));
			outerInputMessage.Add("JobDetailIDs", innerMessage);
			outerInputMessage.Add("SignatureMessageID", messageID.ToString().Replace("{", "").Replace("}", ""));
			// The document body is the remarks, a blank line, today's date as dd-MM-yyyy, a line
			// break and the signer's name.
			outerInputMessage.Add("DocumentContent", additionalRemarks + "\r\n\r\n" + $"{DateTime.Now.ToString("dd-MM-yyyy")}" + "\r\n" + fullName);

			string subject = accountName + " Signed delivery note " + DateTime.Now.ToString("dd-MM-yyyy");

			outerInputMessage.Add("Subject", subject);
			outerInputMessage.Add("Email", email);
			// The subject and the file name use the same local date format, giving
			// SignedDeliveryNote-dd-MM-yyyy.pdf.
			outerInputMessage.Add("Filename", "SignedDeliveryNote-" + DateTime.Now.ToString("dd-MM-yyyy") + ".pdf");

			bool online = !_settings.GetBoolValue("FieldServiceLocal");

			inputMessage.Add("InputMessage", outerInputMessage);
			if (online || IgnoreOnline)
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					try
					{
						if (!await _binaryDataSource.UploadBinaryData(messageID, image, null, CancellationTokenSource))
						{
							returnValue.Type = RepositoryResultType.WithError;
							returnValue.Exception = new Exception("Signature could not be uploaded");
							returnValue.Data = false;
							return returnValue;
						}

						// Only the exact string "success" counts as success, and any other reply
						// turns ErrorMessage into the returned exception. A null reply throws
						// here, and the catch returns that as an error.
						var result = await _dataSource.ActionPostAsync<SVNewSignResult>("/services/calvetro.action.rest.svc/SignJob_Process", inputMessage.ToString(), CancellationTokenSource.Token);
						if (result.ResponseResult == "success")
						{
							returnValue.Type = RepositoryResultType.Ok;
							returnValue.Data = true;
							return returnValue;
						}
						else
						{
							returnValue.Type = RepositoryResultType.WithError;
							returnValue.Exception = new Exception(result.ErrorMessage);
							returnValue.Data = false;
							return returnValue;
						}


					}
					catch (Exception exc)
					{
						// Any exception from the upload or the post ends the call with an error,
						// with no local fallback.
						returnValue.Type = RepositoryResultType.WithError;
						returnValue.Exception = exc;
						return returnValue;
					}

				}
			}

			DBSignData sign = new DBSignData()
			{
				AccountName = accountName,
				AdditionalRemarks = additionalRemarks,
				EmailAddress = email,
				SignDate = DateTime.Now,
				Signature = image,
				Name = fullName,
				ID = Guid.NewGuid(),
			};

			var arr = jobDetails.ToArray();
			// The job IDs are stored as one comma-joined string, e.g. ["a","b"] becomes "a,b".
			sign.JobDetailIDs = string.Join(",", arr);

			// This insert is outside any try, so a failure here throws out of the method.
			await _sqlDataSource.Connection.InsertAsync(sign);

			foreach (var jobDetailID in arr)
			{
				// FindAsync returns null if the main card is missing, and that job is skipped.
				var mainCard = await _sqlDataSource.Connection.FindAsync<DBMainCard>(jobDetailID);
				if (mainCard == null)
					continue;
				Status status = (Status)mainCard.Status;
				// ToBeSigned is OR-ed into the existing flags, so pending flags such as
				// ToBeRealized are kept.
				status = status |= Status.ToBeSigned;
				mainCard.Status = (int)status;
				mainCard.SignIdentifier = sign.ID;
				try
				{
					await _sqlDataSource.Connection.InsertOrReplaceAsync(mainCard);
				}
				catch (Exception ex)
				{
					// A failed save of a card is only reported to analytics. The loop goes on, and
					// the method still returns Ok.
					Utilities.SendExceptionToAnalytics("Error when saving to database DBMainCard " + ex.Message);
				}

			}

			returnValue.Type = RepositoryResultType.Ok;
			returnValue.Data = true;
			// Local tells the caller that the signing was stored on the device and not sent.
			returnValue.Status = RepositoryResultStatus.Local;
			return returnValue;
		}
		/// <summary>
		/// Uses the same online-or-local choice as DoNewSigning. Data is false on every path, so
		/// callers must read Type to tell success from failure.
		/// </summary>
		public async Task<RepositoryResult<bool>> UpdateEvaluationScore(List<string> jobDetails, int score)
		{
			RepositoryResult<bool> returnValue = new RepositoryResult<bool>();
			JObject inputMessage = new JObject();
			JObject outerInputMessage = new JObject();
			JObject innerMessage = new JObject();
			innerMessage.Add("results", new JArray(jobDetails.ToArray()));
			JObject metadata = new JObject();
			metadata.Add("type", "Collection(Edm.Guid)");
			// The payload types the IDs as Collection(Edm.Guid) under the _Metadata key and adds
			// Score beside JobDetailIDs.
			innerMessage.Add("_Metadata", metadata);
			outerInputMessage.Add("JobDetailIDs", innerMessage);
			outerInputMessage.Add("Score", score);
			inputMessage.Add("InputMessage", outerInputMessage);
			if (!_settings.GetBoolValue("FieldServiceLocal") || IgnoreOnline)
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					try
					{
						var result = await _dataSource.ActionPostAsync<SVNewSignResult>("/services/calvetro.action.rest.svc/UpdateEvaluationScore_Process", inputMessage.ToString(), CancellationTokenSource.Token);
						// Because of the null-conditional, a null reply counts as a failure with a
						// null message instead of throwing.
						if (result?.ResponseResult == "success")
						{
							returnValue.Type = RepositoryResultType.Ok;
							returnValue.Data = false;
							return returnValue;
						}
						else
						{
							returnValue.Type = RepositoryResultType.WithError;
							returnValue.Exception = new Exception(result?.ErrorMessage);
							returnValue.Data = false;
							return returnValue;
						}
					}
					catch (Exception exc)
					{
						returnValue.Type = RepositoryResultType.WithError;
						returnValue.Exception = exc;
						returnValue.Data = false;
						return returnValue;
					}
				}
			}

			// One DBRating is written per job. Guid.Parse throws on a malformed ID and the catch
			// turns that into an error, but ratings already written for earlier IDs stay.
			try
			{
				foreach (string id in jobDetails)
				{
					Guid g = Guid.Parse(id);
					await _sqlDataSource.Connection.InsertOrReplaceAsync(new DBRating(g, score));
				}

				returnValue.Type = RepositoryResultType.Ok;
				returnValue.Data = false;
				return returnValue;

			}
			catch (Exception ex)
			{
				returnValue.Type = RepositoryResultType.WithError;
				// Only the message is kept; the original exception type and stack trace are
				// dropped.
				returnValue.Exception = new Exception(ex.Message);
				returnValue.Data = false;
				return returnValue;
			}
		}


		/// <summary>
		/// Returns null only when the server call throws. In local mode, with no internet or with a
		/// null reply, it returns an empty SignDocumentResult.
		/// </summary>
		public async Task<SignDocumentResult> GetSignDocument(string[] messageIds)
		{
			bool online = !_settings.GetBoolValue("FieldServiceLocal");

			SignDocumentResult documentResult = new SignDocumentResult();
			// Each ID is wrapped in single quotes, e.g. [a,b] gives 'a','b'. The ID list is then
			// spliced into a hand-written, single-quoted payload that uses the __metadata key.
			string results = "'" + string.Join("','", messageIds) + "'";
			if (online && Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				string inputMessage = "{'InputMessage': {'JobDetailIDs': {'results': [" + results + "],'__metadata': {'type': 'Collection(Edm.Guid)'}}}}";
				try
				{
					var returnValue = await _dataSource
						.ActionPostAsync<SVSignDocumentResult>("/services/calvetro.action.rest.svc/GetSignDocument_Process", inputMessage, CancellationTokenSource.Token);

					if (returnValue != null)
					{

						documentResult.EmailAddresses = returnValue.EmailAddresses;
						documentResult.JobDetailIDsOut = returnValue.JobDetailIDsOut;
						documentResult.MessageIDs = returnValue.MessageIDs;
						documentResult.FullNames = returnValue.FullNames;
					}
				}
				catch (Exception)
				{
					return null;
				}


			}
			return documentResult;
		}



		/// <summary>
		/// A job counts as signed if the server has signed it or if an offline signing has set
		/// ToBeSigned.
		/// </summary>
		public bool IsSigned(DBTodoItem item)
		{
			Status status = (Status)item.Status;
			if (item.Signed || status.HasFlag(Status.ToBeSigned))
				return true;
			return false;
		}
		/// <summary>
		/// Example: ActualRealization true with ToBeUnRealized set gives false, unless ToBeRealized
		/// is also set.
		/// </summary>
		public bool IsRealized(DBTodoItem item)
		{
			Status status = (Status)item.Status;

			if (item.ActualRealization && !status.HasFlag(Status.ToBeUnRealized)) return true;
			else if (status.HasFlag(Status.ToBeRealized)) return true;
			return false;
		}
		/// <summary>
		/// Reads only the database, whatever the online mode. It returns null when that job is
		/// missing, not realized or already signed.
		/// </summary>
		public async Task<SignListItem> GetSignListItemFromMainCard(string accountID, Guid jobDetailID)
		{
			return (await GetSignListFromDatabase(accountID, jobDetailID)).FirstOrDefault();
		}
		/// <summary>
		/// Lists the account's to-do items whose main card passes the same realized rule as
		/// IsRealized and is neither Signed nor flagged ToBeSigned.
		/// </summary>
		private async Task<List<SignListItem>> GetSignListFromDatabase(string accountID, Guid? jobDetailID = null)
		{
			List<SignListItem> items = new List<SignListItem>();
			var todoItems = _sqlDataSource.Connection.Table<DBTodoItem>().Where(i => i.AccountID.Equals(accountID));
			if (todoItems != null)
				foreach (var todoItem in await todoItems.ToListAsync())
				{
					// With a jobDetailID, only that job passes, but all of the account's to-do
					// items are still loaded.
					if (jobDetailID != null)
						if (!todoItem.JobDetailID.Equals(jobDetailID.Value)) continue;

					// If reading one main card fails, that item is skipped silently.
					try
					{
						DBMainCard mainCard = await _sqlDataSource.Connection.FindAsync<DBMainCard>(todoItem.JobDetailID);
						if (mainCard != null)
						{
							Status status = (Status)mainCard.Status;
							if ((mainCard.ActualRealization && !status.HasFlag(Status.ToBeUnRealized)) || status.HasFlag(Status.ToBeRealized))
							{
								if (!mainCard.Signed && !status.HasFlag(Status.ToBeSigned))
									items.Add(new SignListItem(todoItem, mainCard));
							}
						}
					}
					catch (Exception)
					{
					}

				}
			return items;
		}
	}

}
