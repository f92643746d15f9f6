/*
 * Reads and writes survey data through entity and action endpoints on a Synergy data source, and
 * moves attachment files through binary and external data sources. Query methods build an
 * EndpointBuilder with filters, selected columns and paging, fetch typed data records and copy
 * them field by field into app models. Save methods map models back to data records, or build JSON
 * by hand, and post them. Every list query shares the _skipToken field: each fetch overwrites it
 * with the data source's SkipToken, and the next call with isNext set resumes from it, so pages of
 * two different queries must not be interleaved. Some columns and filters are added only when the
 * server version reported by _applicationInfo is high enough.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Interfaces;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Survey.DataModels;
using TorveDor.Survey.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using CyveTix.DataSources.DataModels;
using TorveDor.Request.Models;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TorveDor.Survey.Repositories
{
    /// <summary>
    /// Every remote call here passes CancellationTokenSource.Token, or the source itself for binary
    /// uploads, so all requests of one repository share one cancellation source.
    /// </summary>
    public class SurveyRepository : BaseRepository, ISurveyRepository
    {
        /// <summary>
        /// Used only by UploadMultipleAttachments to post files to the external attachments API.
        /// </summary>
        private readonly IExternalDataSource _externalDataSource;
        /// <summary>
        /// Handles entity queries, posts and action calls. Its SkipToken property is read right
        /// after a list fetch to move paging forward.
        /// </summary>
        private readonly ISynergyDataSource _synergyDataSource;
        /// <summary>
        /// Receives the raw attachment bytes that UploadAttachment buffers from a stream.
        /// </summary>
        private readonly IBinaryDataSource _binaryDataSource;
        /// <summary>
        /// Supplies ServerInfo.ServerVersion, which decides the free-field columns in SearchSurveys
        /// and the active-version attachment filter.
        /// </summary>
        protected readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Continuation token of the most recent list query, whichever method ran it, and null
        /// before the first fetch. Methods called with isNext copy it into their request; GetItems
        /// treats an empty value as the end of the list.
        /// </summary>
        private string _skipToken = null;
        /// <summary>
        /// Option value of the IncludeCompleted filter that lists completed requests as well;
        /// SearchSurveys compares SelectedOption against it.
        /// </summary>
        private const int IncludeCompleted = 0;
        private const int ExcludeCompleted = 1;

        /// <summary>
        /// Dependencies are only stored here; nothing is fetched until a method is called.
        /// </summary>
        public SurveyRepository(ISynergyDataSource synergyDataSource, IBinaryDataSource binaryDataSource, IApplicationInfo applicationInfo, IExternalDataSource externalDataSource)
        {
            _externalDataSource = externalDataSource;
            _synergyDataSource = synergyDataSource;
            _binaryDataSource = binaryDataSource;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Runs two item queries and merges them. The first returns up to 20 items whose ItemCode
        /// starts with the term; the second returns up to 20 whose description contains it, so one
        /// call returns at most 40 items, code matches first. Only the description query takes the
        /// skip token, so with isNext set the code query runs again from its first page and its
        /// matches still lead the list.
        /// </summary>
        public async Task<List<Item>> SearchItems(string searchTerm, string assortment, bool isNext)
        {
            // Doubles single quotes so the term stays inside the quoted filter literal, e.g. it's
            // becomes it''s. A null term stays null and interpolates as empty text, giving
            // startswith(ItemCode, '').
            var escapedSearchTerm = searchTerm?.Replace("'", "''");
            var eBFirst = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Top = 20,
                OrderBy = "ItemCode",
                Filters = new List<IFilter>()
                      {
                        new BoolFilter(value: $"startswith(ItemCode, '{escapedSearchTerm}')", isNested: true)
                      }
            };
            // The text filter is already present, so the assortment filter is joined to it with
            // 'and'.
            SetAssortmentQuery(assortment, eBFirst);

            var result = await _synergyDataSource.GetListAsync<ItemData>(eBFirst.Build(), CancellationTokenSource.Token);

            //omschrijving query
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Top = 20,
                OrderBy = "CountrySpecificDescription",
                Filters = new List<IFilter>()
                      {
                        new BoolFilter(value: $"substringof('{escapedSearchTerm}', CountrySpecificDescription)", isNested: true)
                      }
            };
            SetAssortmentQuery(assortment, eB);

            // Paging applies only to this description query, not to the code query above.
            if (isNext)
            {
                eB.SkipToken = _skipToken;
            }
            // A description match that the code query already returned is skipped by ItemCode. For
            // example, if item A100's code and description both match, it appears once, at its
            // place among the code matches.
            foreach (var item in await _synergyDataSource.GetListAsync<ItemData>(eB.Build(), CancellationTokenSource.Token))
            {
                //removed duplicate entries with the code query
                if (!result.Any(x => x.ItemCode.Equals(item.ItemCode)))
                {
                    result.Add(item);
                }
            }

            // The token saved here belongs to the description query, because that was the last
            // call made on the data source.
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToItemListFromData(result);
        }

        /// <summary>
        /// Appends an Assortment equality filter when assortment is not empty. Text that does not
        /// parse as an integer leaves ass at 0, so an input such as X filters on Assortment 0
        /// instead of throwing. The filter gets the 'and' operator only when the builder already
        /// holds a filter, so a first filter has no leading operator.
        /// </summary>
        private static void SetAssortmentQuery(string assortment, EndpointBuilder eb)
        {
            if (!string.IsNullOrEmpty(assortment))
            {
                var ass = 0;
                _ = int.TryParse(assortment, out ass);
                if (eb.Filters.Count > 0)
                    eb.Filters.Add(new IntegerFilter(filter: "and", column: "Assortment", value: ass));
                else
                    eb.Filters.Add(new IntegerFilter(column: "Assortment", value: ass));
            }
        }

        /// <summary>
        /// Lists items 20 at a time in description order. Unlike SetAssortmentQuery, int.Parse here
        /// throws FormatException for a non-numeric assortment.
        /// </summary>
        public async Task<List<Item>> GetItems(string assortment, bool isNext)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Top = 20,
                OrderBy = "CountrySpecificDescription"
            };
            if (!string.IsNullOrEmpty(assortment))
            {
                eB.Filters.Add(new IntegerFilter(column: "Assortment", value: int.Parse(assortment)));
            }
            if (isNext)
            {
                // An empty token after an earlier fetch means the last page was already read, so
                // no request is sent and an empty list comes back.
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<Item>();
                }
                eB.SkipToken = _skipToken;
            }
            List<ItemData> data = await _synergyDataSource.GetListAsync<ItemData>(eB.Build(), CancellationTokenSource.Token);
            // Saved so that the next call with isNext set continues from this page.
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToItemListFromData(data);
        }

        /// <summary>
        /// Always fetches the first page, but the private overload still replaces _skipToken.
        /// </summary>
        public async Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID)
        {
            return await GetSurveyQA(surveyHeaderID, false);
        }

        /// <summary>
        /// Questions of one group within a header, first page only.
        /// </summary>
        public async Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID, string surveyGroupCode)
        {
            return await GetSurveyQA(surveyHeaderID, surveyGroupCode, false);
        }

        /// <summary>
        /// Delegates to the private GetSurveyAllQA, whose query has the same single header filter
        /// as GetSurveyQA(string).
        /// </summary>
        public async Task<List<SurveyQuestion>> GetSurveyAllQA(string surveyHeaderID)
        {
            return await GetSurveyAllQA(surveyHeaderID, false);
        }

        /// <summary>
        /// Groups of one survey code, first page only.
        /// </summary>
        public async Task<List<SurveyGroup>> GetSurveyGroup(string surveyCode)
        {
            return await GetSurveyGroup(surveyCode, false);
        }

        /// <summary>
        /// Reads the free-field configuration record and keeps its four slots in order, dropping
        /// any slot set to 0. For example, slots 3, 0, 7, 0 give [3, 7]. SearchSurveys turns these
        /// numbers into SurveyFreeField{n} columns.
        /// </summary>
        public async Task<List<int>> GetFreeFieldNumbers()
        {
            var freeFieldNumbers = new List<int>();
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyFreeFields");
            SurveyFreeFieldsData surveyFreeFieldsData = await _synergyDataSource.GetEntityAsync<SurveyFreeFieldsData>(eB.Build(), CancellationTokenSource.Token);

            if (surveyFreeFieldsData.SurveyFreeField1 != 0)
                freeFieldNumbers.Add(surveyFreeFieldsData.SurveyFreeField1);

            if (surveyFreeFieldsData.SurveyFreeField2 != 0)
                freeFieldNumbers.Add(surveyFreeFieldsData.SurveyFreeField2);

            if (surveyFreeFieldsData.SurveyFreeField3 != 0)
                freeFieldNumbers.Add(surveyFreeFieldsData.SurveyFreeField3);

            if (surveyFreeFieldsData.SurveyFreeField4 != 0)
                freeFieldNumbers.Add(surveyFreeFieldsData.SurveyFreeField4);

            return freeFieldNumbers;
        }

        /// <summary>
        /// Fetches the header whose integer ID equals surveyHeaderID. int.Parse throws
        /// FormatException for non-numeric text, and a null record maps to a null header.
        /// </summary>
        public async Task<SurveyHeader> GetSurveyHeader(string surveyHeaderID)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyHeader");
            eB.Filters = new List<IFilter>()
            {
               new IntegerFilter(column: "ID", value:int.Parse(surveyHeaderID))
            };
            SurveyHeaderData surveyHeaderData = await _synergyDataSource.GetEntityAsync<SurveyHeaderData>(eB.Build(), CancellationTokenSource.Token);

            return SurveyHeaderFromData(surveyHeaderData);
        }

        /// <summary>
        /// Posts the mapped header to the header entity set and maps the record in the reply, so
        /// the returned header reflects what the server sent back rather than the argument.
        /// </summary>
        public async Task<SurveyHeader> SaveSurveyHeader(SurveyHeader surveyHeader)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyHeader");

            var data = DataFromSurveyHeader(surveyHeader);
            var surveyHeaderData = await _synergyDataSource.PostAsync<SurveyHeaderData>(eB.Build(), postData: JsonConvert.SerializeObject(data), CancellationTokenSource.Token);

            return SurveyHeaderFromData(surveyHeaderData);
        }

        /// <summary>
        /// Posts the answer as a response entity through the entity endpoint and maps the reply
        /// with SurveyResponseFromData. SaveSurveyResponse sends the same answer through the
        /// processing action instead.
        /// </summary>
        public async Task<SurveyResponse> SaveSurveyQuestion(SurveyQuestion surveyQuestion)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyResponses");

            var data = DataFromSurveyQuestion(surveyQuestion);
            var surveyResponseData = await _synergyDataSource.PostAsync<SurveyResponseData>(eB.Build(), postData: JsonConvert.SerializeObject(data), CancellationTokenSource.Token);

            return SurveyResponseFromData(surveyResponseData);
        }

        /// <summary>
        /// Builds the action's JSON body by hand from the answer fields that are not null, posts it
        /// to the response-processing action and returns a SurveyResponse carrying only the ID from
        /// the reply.
        /// </summary>
        public async Task<SurveyResponse> SaveSurveyResponse(SurveyQuestion surveyQuestion)
        {
            var queParams = string.Empty;

            // queParams starts empty, so the first separator is empty. The ID pair is written only
            // for a response that already exists.
            var separator = string.IsNullOrWhiteSpace(queParams) ? "" : ",";
            if (surveyQuestion.SurveyResponseID != null)
            {
                queParams += $"{separator}\"ID\":\"{surveyQuestion.SurveyResponseID}\"";
            }

            // From here on queParams is never empty, so the separator worked out on the next line
            // stays ',' for every later pair.
            separator = string.IsNullOrWhiteSpace(queParams) ? "" : ",";
            queParams += $"{separator}\"SurveyHeaderID\":\"{surveyQuestion.SurveyHeaderID}\"";
            separator = string.IsNullOrWhiteSpace(queParams) ? "" : ",";
            queParams += $"{separator}\"SurveyQuestion\":\"{surveyQuestion.SurveyQuestionGUID}\"";

            // JsonConvert.ToString adds the quotes and escapes the text, so quotes or line breaks
            // inside an answer keep the body valid JSON.
            if (surveyQuestion.AnswerText != null)
            {
                queParams += $"{separator}\"AnswerText\":{JsonConvert.ToString(surveyQuestion.AnswerText)}";
            }
            if (surveyQuestion.AnswerValues != null)
            {
                queParams += $"{separator}\"AnswerValues\":\"{surveyQuestion.AnswerValues}\"";
            }
            if(surveyQuestion.AnswerAmount != null)
            {
                // The amount is written as a bare JSON number. ToString formats it with the
                // current culture, and the device locale's decimal separator is then swapped for
                // '.', e.g. 12,5 under a comma-decimal locale becomes 12.5.
                var deviceLocale = IoC.Container.Resolve<ILocale>().GetLocale();
                var answerValue = surveyQuestion.AnswerAmount.ToString().Replace(deviceLocale.NumberFormat.NumberDecimalSeparator, ".");
                queParams += $"{separator}\"AnswerAmount\":{answerValue}";
            }
            if (surveyQuestion.AnswerNumber != null)
            {
                // The number is written bare, without quotes.
                queParams += $"{separator}\"AnswerNumber\":{surveyQuestion.AnswerNumber}";
            }
            if (surveyQuestion.AnswerAdditionalRemark != null)
            {
                queParams += $"{separator}\"AdditionalRemark\":{JsonConvert.ToString(surveyQuestion.AnswerAdditionalRemark)}";
            }

            // Wraps the pairs into the action message, e.g.
            // {"InputMessage":{"SurveyHeaderID":"7","SurveyQuestion":"<guid>","AnswerNumber":3}}.
            queParams = "{\"InputMessage\":{" + queParams + "}}";

            var surveyResponseData = await _synergyDataSource.ActionPostAsync<SurveyAnswerData>($"/services/calvetro.action.rest.svc/CSSSResponseAction_Process", queParams, CancellationTokenSource.Token);

            // The caller gets only the response ID. Other fields of the reply are not copied.
            return (new SurveyResponse() { SurveyResponseID = surveyResponseData.ID });
        }

        /// <summary>
        /// Posts an app-log entry saying that survey id was opened. Because the method is async
        /// void, callers cannot await it and continue before the log request finishes.
        /// </summary>
        public async void RegisterSurveyOpened(int id)
        {
            // Doubled braces are literal braces in the interpolated string. For id 42 the body is
            // { "InputMessage": { "Entity":"Survey", "Value":"42"} }.
            var json = $"{{ \"InputMessage\": {{ \"Entity\":\"Survey\", \"Value\":\"{id}\"}} }}";
            await _synergyDataSource.SendBacoAppLogAsync(json);
        }

        public async Task<SurveyItem> GetSurvey(string surveyHeaderId)
        {
            // Select returns the fields that the mapping below reads: SurveyHeaderID,
            // RequestDescription, SurveyDescription and RequestID.
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyRequests")
            {
                Select = new List<string>()
                {
                    "SurveyHeaderID",
                    "SurveyDescription",
                    "RequestDescription",
                    "RequestID"
                },
                Filters = new List<IFilter>()
                {
                   new IntegerFilter(column: "SurveyHeaderID", value:int.Parse(surveyHeaderId))
                }
            };
            // A null record gives a null SurveyItem. int.Parse above throws FormatException for a
            // non-numeric id.
            SurveyData eBsurvey = await _synergyDataSource.GetEntityAsync<SurveyData>(eB.Build(), CancellationTokenSource.Token);
            return SurveyItemFromData(eBsurvey);
        }

        /// <summary>
        /// Looks up one survey request by RequestID. Any exception from the fetch or the mapping is
        /// caught, so a failed call and a missing record both return null.
        /// </summary>
        public async Task<SurveyRequest> GetSurveyRequest(Guid requestID)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyRequests")
            {
                Filters = new List<IFilter>()
                {
                   new GuidFilter(column: "RequestID", value: requestID)
                }
            };
            try
            {
                SurveyRequestData surveyRequestData = await _synergyDataSource.GetEntityAsync<SurveyRequestData>(eB.Build(), CancellationTokenSource.Token);
                if (surveyRequestData != null)
                {
                    return SurveyRequestFromData(surveyRequestData);
                }
            }
            catch(Exception)
            { }
            return null;
        }

        /// <summary>
        /// Fetches the survey type for a header and maps its three fields. Errors during the fetch
        /// give null, but int.Parse runs before the try block, so a non-numeric id still throws
        /// FormatException.
        /// </summary>
        public async Task<SurveyType> GetSurveyType(string surveyHeaderID)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyTypes")
            {
                Filters = new List<IFilter>()
                {
                   new IntegerFilter(column: "surveyHeaderID", value:int.Parse(surveyHeaderID))
                }
            };
            try
            {
                SurveyTypeData surveyTypeData = await _synergyDataSource.GetEntityAsync<SurveyTypeData>(eB.Build(), CancellationTokenSource.Token);
                if (surveyTypeData != null)
                {
                    return SurveyTypeFromData(surveyTypeData);
                }
            }
            catch(Exception)
            { }
            return null;
        }


        /// <summary>
        /// Keeps only the item code and the country-specific description. A null list gives an
        /// empty list.
        /// </summary>
        private List<Item> ConvertToItemListFromData(List<ItemData> data)
        {
            var items = new List<Item>();

            if (data != null)
            {
                foreach (ItemData itemData in data)
                {
                    var item = new Item
                    {
                        Code = itemData.ItemCode,
                        Description = itemData.CountrySpecificDescription
                    };

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Fetches the questions of one header. With isNext set it resumes from _skipToken, and in
        /// every case it replaces _skipToken with the new token. Each record is copied through
        /// SurveyQAFromData.
        /// </summary>
        private async Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID, bool isNext)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyQuestionList")
            {
                Filters = new List<IFilter>()
                {
                   new IntegerFilter(column: "SurveyHeaderID", value:int.Parse(surveyHeaderID))
                }
            };
            if (isNext)
            {
                eB.SkipToken = _skipToken;
            }

            var data = await _synergyDataSource.GetListAsync<SurveyQuestion>(eB.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return data.Select(SurveyQAFromData).ToList();
        }

        /// <summary>
        /// Same as the header-only query, plus an 'and' filter on SurveyGroupCode that narrows the
        /// result to one group.
        /// </summary>
        private async Task<List<SurveyQuestion>> GetSurveyQA(string surveyHeaderID, string surveyGroupCode, bool isNext)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyQuestionList")
            {
                Filters = new List<IFilter>()
                {
                   new IntegerFilter(column: "SurveyHeaderID", value:int.Parse(surveyHeaderID)),
                   new StringFilter( filter: "and", column: "SurveyGroupCode", value:surveyGroupCode)
                }
            };
            if (isNext)
            {
                eB.SkipToken = _skipToken;
            }

            var data = await _synergyDataSource.GetListAsync<SurveyQuestion>(eB.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return data.Select(SurveyQAFromData).ToList();
        }

        /// <summary>
        /// Builds the same header-only query as GetSurveyQA(string, bool), with the same paging and
        /// token update.
        /// </summary>
        private async Task<List<SurveyQuestion>> GetSurveyAllQA(string surveyHeaderID, bool isNext)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyQuestionList")
            {
                Filters = new List<IFilter>()
                {
                   new IntegerFilter(column: "SurveyHeaderID", value:int.Parse(surveyHeaderID))
                }
            };
            if (isNext)
            {
                eB.SkipToken = _skipToken;
            }

            var data = await _synergyDataSource.GetListAsync<SurveyQuestion>(eB.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return data.Select(SurveyQAFromData).ToList();
        }

        /// <summary>
        /// Copies each listed property into a new SurveyQuestion, so later changes to the result's
        /// own properties leave the fetched record unchanged. Properties not named here keep their
        /// defaults.
        /// </summary>
        private SurveyQuestion SurveyQAFromData(SurveyQuestion data)
        {
            return new SurveyQuestion
            {
                QuestionCode = data.QuestionCode,
                QuestionDescription = data.QuestionDescription,
                Question = data.Question,
                AnswerType = data.AnswerType,
                AnswerAddAttachment = data.AnswerAddAttachment,
                AnswerAddRemark = data.AnswerAddRemark,
                AnswerMandatory = data.AnswerMandatory,
                AnswerAddItemQuantity = data.AnswerAddItemQuantity,
                QuestionChoices = data.QuestionChoices,
                SurveyGroupCode = data.SurveyGroupCode,
                SurveyGroupDescription = data.SurveyGroupDescription,
                SurveyCode = data.SurveyCode,
                SurveyGroupNr = data.SurveyGroupNr,
                NumberQuestionsInGroup = data.NumberQuestionsInGroup,
                SurveyGroupQuestionNr = data.SurveyGroupQuestionNr,
                SurveyDescription = data.SurveyDescription,
                SurveyRequestID = data.SurveyRequestID,
                SurveyHeaderID = data.SurveyHeaderID,
                SurveyQuestionGUID = data.SurveyQuestionGUID,
                SurveyResponseID = data.SurveyResponseID,
                AnswerAmount = data.AnswerAmount,
                AnswerNumber = data.AnswerNumber,
                AnswerText = data.AnswerText,
                AnswerChoice = data.AnswerChoice,
                AnswerTextDescription = data.AnswerTextDescription,
                AnswerOptions = data.AnswerOptions,
                AnswerAttachmentsID = data.AnswerAttachmentsID,
                AnswerAdditionalRemark = data.AnswerAdditionalRemark,
                AnswerAssortment = data.AnswerAssortment,
                Score = data.Score,
                IsFractionAllowedItem = data.IsFractionAllowedItem,
                AnswerMandatoryRemark = data.AnswerMandatoryRemark,
                AnswerMandatoryAttachment = data.AnswerMandatoryAttachment,
                QuestionInActive = data.QuestionInActive
            };
        }

        /// <summary>
        /// Selects five columns filtered by surveyCode, but SurveyGroupFromData keeps only the
        /// group code and description. With isNext set it resumes from _skipToken.
        /// </summary>
        private async Task<List<SurveyGroup>> GetSurveyGroup(string surveyCode, bool isNext)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyGroups")
            {
                Select = new List<string>()
                {
                    "groupID",
                    "groupCode",
                    "groupDescription",
                    "surveyCode",
                    "NumOrder"
                },
                Filters = new List<IFilter>()
                {
                   new StringFilter(column: "surveyCode", value:surveyCode)
                }
            };
            if (isNext)
            {
                eB.SkipToken = _skipToken;
            }

            var data = await _synergyDataSource.GetListAsync<SurveyGroup>(eB.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return data.Select(SurveyGroupFromData).ToList();
        }

        /// <summary>
        /// Only code and description are carried over; the other selected columns are dropped.
        /// </summary>
        private SurveyGroup SurveyGroupFromData(SurveyGroup data)
        {
            return new SurveyGroup
            {
                GroupCode = data.GroupCode,
                GroupDescription = data.GroupDescription
            };
        }

        /// <summary>
        /// Maps the lower-case fields of the type record onto SurveyType.
        /// </summary>
        private SurveyType SurveyTypeFromData(SurveyTypeData data)
        {
            return new SurveyType
            {
                TypeCode = data.typeCode,
                TypeDescription = data.typeDescription,
                TypeEnterHours = data.typeEnterHours
            };
        }

        /// <summary>
        /// Maps a header record to the app model: null in gives null out, and the ID is kept as
        /// text.
        /// </summary>
        private SurveyHeader SurveyHeaderFromData(SurveyHeaderData surveyHeaderData)
        {
            if (surveyHeaderData != null)
            {
                var headerItem = new SurveyHeader
                {
                    AdditionalRemarks = surveyHeaderData.CSSSAdditionalremark,
                    CompletedData = surveyHeaderData.CSSSCompleteDate,
                    ConductedBy = surveyHeaderData.CSSSConductedBy,
                    RequestID = surveyHeaderData.CSSSRequest,
                    StartDate = surveyHeaderData.CSSSStartDate,
                    SurveyCode = surveyHeaderData.CSSSSurvey,
                };
                if (surveyHeaderData.ID.ToString() != null)
                    headerItem.SurveyHeaderID = surveyHeaderData.ID.ToString();

                // A missing total score becomes 0, e.g. a CSSSTotalScore of null gives 0 and 7.5
                // gives 7.5.
                headerItem.TotalScore = surveyHeaderData.CSSSTotalScore != null ? (double)surveyHeaderData.CSSSTotalScore : 0;

                return headerItem;
            }
            return null;
        }

        /// <summary>
        /// Reverse of SurveyHeaderFromData, with null in giving null out.
        /// </summary>
        private SurveyHeaderData DataFromSurveyHeader(SurveyHeader surveyHeader)
        {
            if (surveyHeader != null)
            {
                var headerItem = new SurveyHeaderData
                {
                    CSSSAdditionalremark = surveyHeader.AdditionalRemarks,
                    CSSSCompleteDate = surveyHeader.CompletedData,
                    CSSSConductedBy = surveyHeader.ConductedBy,
                    CSSSRequest = surveyHeader.RequestID,
                    CSSSStartDate = surveyHeader.StartDate,
                    CSSSSurvey = surveyHeader.SurveyCode,
                };
                // The ID is set only when SurveyHeaderID is present, so a new header is posted
                // without one. int.Parse throws for non-numeric text.
                if(surveyHeader.SurveyHeaderID != null)
                    headerItem.ID = int.Parse(surveyHeader.SurveyHeaderID);
                
                headerItem.CSSSTotalScore = surveyHeader.TotalScore;

                return headerItem;
            }
            return null;
        }

        /// <summary>
        /// Maps the reply of a response post to SurveyResponse: null in gives null out.
        /// </summary>
        private SurveyResponse SurveyResponseFromData(SurveyResponseData surveyResponseData)
        {
            if (surveyResponseData != null)
            {
                var item = new SurveyResponse
                {
                    AdditionalRemarks = surveyResponseData.CSSSAdditionalRemark,
                    AnswerAmount = surveyResponseData.CSSSAnswerAmount,
                    AnswerNumber = surveyResponseData.CSSSAnswerNumber,
                    AnswerText = surveyResponseData.CSSSAnswerText,
                    SurveyHeaderID = surveyResponseData.CSSSSurveyHeaderID,
                    SurveyQuestionGUID = surveyResponseData.CSSSSurveyQuestion,
                };

                if (surveyResponseData.ID.ToString() != null)
                    item.SurveyResponseID = surveyResponseData.ID;

                item.Score = surveyResponseData.CSSSScore;

                return item;
            }
            return null;
        }

        /// <summary>
        /// Builds the response entity that SaveSurveyQuestion posts: null in gives null out.
        /// </summary>
        private SurveyResponseData DataFromSurveyQuestion(SurveyQuestion surveyQuestion)
        {
            if (surveyQuestion != null)
            {
                var item = new SurveyResponseData
                {
                    CSSSAdditionalRemark = surveyQuestion.AnswerAdditionalRemark,
                    CSSSAnswerAmount = surveyQuestion.AnswerAmount,
                    CSSSAnswerNumber = surveyQuestion.AnswerNumber,
                    CSSSAnswerText = surveyQuestion.AnswerText,
                    CSSSSurveyHeaderID = surveyQuestion.SurveyHeaderID,
                    CSSSSurveyQuestion = surveyQuestion.SurveyQuestionGUID,
                };

                if (surveyQuestion.AnswerAttachmentsID != null)
                {
                    // The attachment ID is written as text with any '{' and '}' removed.
                    item.CSSSAttachmentsID = surveyQuestion.AnswerAttachmentsID.Value.ToString().Replace("{", string.Empty).Replace("}", string.Empty);
                }
                // The ID is set only for an existing response, so a new answer is posted without
                // one.
                if (surveyQuestion.SurveyResponseID != null)
                    item.ID = surveyQuestion.SurveyResponseID;


                item.CSSSScore = surveyQuestion.Score;

                return item;
            }
            return null;
        }


        /// <summary>
        /// Maps a question's answer onto the action-message shape SurveyAnswerData, with the same
        /// null and ID rules as DataFromSurveyQuestion.
        /// </summary>
        private SurveyAnswerData DataFromResponse(SurveyQuestion surveyQuestion)
        {
            if (surveyQuestion != null)
            {
                var item = new SurveyAnswerData
                {
                    AdditionalRemark = surveyQuestion.AnswerAdditionalRemark,
                    AnswerAmount = surveyQuestion.AnswerAmount,
                    AnswerNumber = surveyQuestion.AnswerNumber,
                    AnswerText = surveyQuestion.AnswerText,
                    SurveyHeaderID = surveyQuestion.SurveyHeaderID,
                    SurveyQuestion = surveyQuestion.SurveyQuestionGUID,
                };

                if (surveyQuestion.SurveyResponseID != null)
                    item.ID = surveyQuestion.SurveyResponseID;


                item.Score = surveyQuestion.Score;

                return item;
            }
            return null;
        }

        /// <summary>
        /// Fetches up to 20 survey requests without filters, resumes from _skipToken when isNext is
        /// set, and converts them with the list overload.
        /// </summary>
        private async Task<List<SurveyListItem>> GetSurveys(bool isNext)
        {
            var queryBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyRequests")
            {
                Top = 20
            };
            if (isNext)
            {
                queryBuilder.SkipToken = _skipToken;
            }
            List<SurveyListItemData> query = await _synergyDataSource.GetListAsync<SurveyListItemData>(queryBuilder.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToSurveyListFromData(query);
        }

        /// <summary>
        /// Overload for a SQLite TableQuery. Each row maps through RecentItemFromData, and a null
        /// query gives an empty list.
        /// </summary>
        protected List<SurveyListItem> ConvertToSurveyListFromData(TableQuery<SurveyListItemData> data)
        {
            var items = new List<SurveyListItem>();

            if (data != null)
            {
                foreach (SurveyListItemData surveyData in data)
                {
                    SurveyListItem item = RecentItemFromData(surveyData);

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Same mapping for an in-memory list, with null giving an empty list.
        /// </summary>
        protected List<SurveyListItem> ConvertToSurveyListFromData(List<SurveyListItemData> data)
        {
            var items = new List<SurveyListItem>();

            if (data != null)
            {
                foreach (SurveyListItemData surveyData in data)
                {
                    SurveyListItem item = RecentItemFromData(surveyData);

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Keeps name, description, ID and request ID only.
        /// </summary>
        private static SurveyListItem RecentItemFromData(SurveyListItemData survey)
        {
            return new SurveyListItem
            {
                Name = survey.Name,
                Description = survey.Description,
                Id = survey.ID,
                RequestId = survey.RequestID
            };
        }

        /// <summary>
        /// Maps a survey-requests record to SurveyItem, turning the header ID into text. Null in
        /// gives null out.
        /// </summary>
        private SurveyItem SurveyItemFromData(SurveyData data)
        {
            SurveyItem surveyItem = null;
            if (data != null)
            {
                surveyItem = new SurveyItem
                {
                    SurveyID = data.SurveyHeaderID.ToString(),
                    AcoountName = data.RequestDescription,
                    SurveyDescription = data.SurveyDescription,
                    RequestID = data.RequestID
                };
            }
            return surveyItem;
        }

        /// <summary>
        /// Lists the survey requests assigned to resourceID. Option 0 of "IncludeCompleted" lists
        /// completed requests as well as open ones. Any other option, or a missing filter, queries
        /// only requests that are not completed.
        /// </summary>
        public async Task<List<SurveyListItem>> SearchSurveys(int resourceID, FilterData filterData, List<int> freeFields)
        {
            var isCompleted = false;
            // Identifier matching is case-sensitive. filterData and its Filters list must not be
            // null.
            var includeCompletedFilter = filterData.Filters.FirstOrDefault(f => f.Identifier.Equals("IncludeCompleted"));
            if (includeCompletedFilter != null)
            {
                isCompleted = includeCompletedFilter.SelectedOption == IncludeCompleted;
            }

            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyRequests")
            {
                Select = new List<string>()
                      {
                        "SurveyHeaderID",
                        "SurveyDescription",
                        "RequestDescription",
                        "RequestID",
                        "RequestNumber",
                        "AccountCode",
                        "AccountName",
                        "AccountAddress",
                        "AccountZip",
                        "AccountCity",
                        "ProjectNumber",
                        "ProjectDescription",
                        "SurveyStartdate",
                        "SurveyCompletedate",
                        "SurveyStarted"

                      },
                Filters = new List<IFilter>()
                      {
                        new IntegerFilter(column: "PersonID", value: resourceID),
                      }
            };
            // For open-only lists, an 'and' filter requiring IsCompleted to be false follows the
            // PersonID filter.
            if (!isCompleted)
            {
                eB.Filters.Add(new BoolFilter("and", "IsCompleted", false));
            }
            //Supported since 502
            if ((_applicationInfo.ServerInfo.ServerVersion >= 502.2) || (_applicationInfo.ServerInfo.ServerVersion >= 501.1 && _applicationInfo.ServerInfo.ServerVersion < 502.0))
            {
                // Servers from 502.2 up, and from 501.1 up to but not including 502.0, return the
                // four UseSurveyFreeField columns. For example, 501.5 and 503 qualify, but 502.1
                // does not.
                eB.Select.Add("UseSurveyFreeField1");
                eB.Select.Add("UseSurveyFreeField2");
                eB.Select.Add("UseSurveyFreeField3");
                eB.Select.Add("UseSurveyFreeField4");
            }

            if (freeFields != null)
            {
                // One column is added per configured number, e.g. [3, 7] selects SurveyFreeField3
                // and SurveyFreeField7.
                foreach (var freeFieldNumber in freeFields)
                {
                    eB.Select.Add($"SurveyFreeField{freeFieldNumber}");
                }
            }

            var accountListItemData = await _synergyDataSource.GetListAsync<SurveyData>(eB.Build(), CancellationTokenSource.Token);
            // A null list gives an empty result and leaves _skipToken unchanged.
            if (accountListItemData != null)
            {
                _skipToken = _synergyDataSource.SkipToken;

                var items = new List<SurveyListItem>();
                var surveyItems = new List<SurveyListItem>();
                var notStartedSurveyItems = new List<SurveyListItem>();

                // Requests without a start date are kept apart and appended after the sorted
                // started ones, in server order, so they end the list whichever sort is chosen.
                foreach (var surveyData in accountListItemData)
                {
                    if(surveyData.SurveyStartdate == null)
                        notStartedSurveyItems.Add(ConvertToSurveyListItemFromData(surveyData, freeFields));
                    else
                        surveyItems.Add(ConvertToSurveyListItemFromData(surveyData, freeFields));
                }

                // The start-date sort orders first by SurveyStarted, then by the parsed start
                // date, then by description; the other sort drops the SurveyStarted key.
                // ParseExact uses the dd-MM-yyyy pattern with the current culture and throws
                // FormatException for a start date that ConvertToSurveyListItemFromData could not
                // trim to that form. Descending reverses every key.
                if (filterData.Sorting.SelectedColumn == (int)SortingOptions.StartDate)
                {
                    //Sort on date in c# is needed 
                    if (filterData.Sorting.IsDescending)
                        surveyItems = surveyItems.OrderByDescending(r => r.SurveyStarted).ThenByDescending(r => DateTime.ParseExact(r.StartDate, "dd-MM-yyyy", null)).ThenByDescending(r => r.Description).ToList();
                    else
                        surveyItems = surveyItems.OrderBy(r => r.SurveyStarted).ThenBy(r => DateTime.ParseExact(r.StartDate, "dd-MM-yyyy", null)).ThenBy(r => r.Description).ToList();

                }
                else
                {
                    //Sort on date in c# is needed 
                    if (filterData.Sorting.IsDescending)
                        surveyItems = surveyItems.OrderByDescending(r => DateTime.ParseExact(r.StartDate, "dd-MM-yyyy", null)).ThenByDescending(r => r.Description).ToList();
                    else
                        surveyItems = surveyItems.OrderBy(r => DateTime.ParseExact(r.StartDate, "dd-MM-yyyy", null)).ThenBy(r => r.Description).ToList();
                }
                // Started requests first, then the not-started ones.
                items.AddRange(surveyItems);
                items.AddRange(notStartedSurveyItems);
                return items;
            }
            return new List<SurveyListItem>();
        }

        /// <summary>
        /// Builds one list row from a request record and writes the trimmed start date back into
        /// data. Rows without a header ID leave Id at its default; otherwise Id is the parsed
        /// header ID. Free fields come from the UseSurveyFreeField columns on servers that return
        /// them, and otherwise from SurveyFreeField{n} properties read by reflection.
        /// </summary>
        private SurveyListItem ConvertToSurveyListItemFromData(SurveyData data, List<int> freeFieldNumbers)
        {
            SurveyListItem item;

            if(!string.IsNullOrEmpty(data.SurveyStartdate))
            {
                // Keeps the text before the first space, e.g. a dd-MM-yyyy date followed by a time
                // becomes its date part. The trimmed value replaces the original only if it parses
                // as dd-MM-yyyy under nl-NL; otherwise the full text stays.
                var date = data.SurveyStartdate.Split(' ')[0];
                if (DateTime.TryParseExact(date, "dd-MM-yyyy", CultureInfo.CreateSpecificCulture("nl-NL"), DateTimeStyles.None, out _))
                {
                    data.SurveyStartdate = date;
                }
            }

            // Without a header ID no Id is set. The other branch's int.Parse throws for a
            // non-numeric ID.
            if (data.SurveyHeaderID == null)
            {
                item = new SurveyListItem
                {
                    SurveyHeaderId = data.SurveyHeaderID,
                    Description = data.SurveyDescription,
                    Name = data.RequestDescription,
                    RequestId = data.RequestID,
                    RequestNumber = data.RequestNumber,
                    AccountName = data.AccountName,
                    AccountAddress = data.AccountAddress,
                    AccountZipCode = data.AccountZip,
                    AccountCity = data.AccountCity,
                    ProjectNumber = data.ProjectNumber,
                    ProjectDescription = data.ProjectDescription,
                    StartDate = data.SurveyStartdate,
                    CompletedDate = data.SurveyCompletedate,
                    SurveyStarted = data.SurveyStarted
                };
            }
            else
            {
                item = new SurveyListItem
                {
                    Id = int.Parse(data.SurveyHeaderID),
                    SurveyHeaderId = data.SurveyHeaderID,
                    Description = data.SurveyDescription,
                    Name = data.RequestDescription,
                    RequestId = data.RequestID,
                    RequestNumber = data.RequestNumber,
                    AccountName = data.AccountName,
                    AccountAddress = data.AccountAddress,
                    AccountZipCode = data.AccountZip,
                    AccountCity = data.AccountCity,
                    ProjectNumber = data.ProjectNumber,
                    ProjectDescription = data.ProjectDescription,
                    StartDate = data.SurveyStartdate,
                    CompletedDate = data.SurveyCompletedate,
                    SurveyStarted = data.SurveyStarted
                };
            }
            //Supported Since 502
            if ((_applicationInfo.ServerInfo.ServerVersion >= 502.2) || (_applicationInfo.ServerInfo.ServerVersion >= 501.1 && _applicationInfo.ServerInfo.ServerVersion < 502.0))
            {
                // Same version range as the select in SearchSurveys. Each slot that is not null is
                // appended in order 1 to 4, so FreeFields gains between zero and four entries.
                if (data.UseSurveyFreeField1 != null)
                {
                    item.FreeFields.Add(data.UseSurveyFreeField1);
                }

                if (data.UseSurveyFreeField2 != null)
                {
                    item.FreeFields.Add(data.UseSurveyFreeField2);
                }

                if (data.UseSurveyFreeField3 != null)
                {
                    item.FreeFields.Add(data.UseSurveyFreeField3);
                }

                if (data.UseSurveyFreeField4 != null)
                {
                    item.FreeFields.Add(data.UseSurveyFreeField4);
                }
            }
            else
            {
                if (freeFieldNumbers != null)
                {
                    // Older servers use the numbers from GetFreeFieldNumbers to pick
                    // SurveyFreeField{n} properties by name. A number with no matching property on
                    // SurveyData is skipped.
                    foreach (var freeFieldNumber in freeFieldNumbers)
                    {
                        var propertyInfo = typeof(SurveyData).GetProperty($"SurveyFreeField{freeFieldNumber}");
                        if (propertyInfo != null)
                        {
                            item.FreeFields.Add((string)propertyInfo.GetValue(data));
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Copies the request record field by field into SurveyRequest: null in gives null out.
        /// </summary>
        private SurveyRequest SurveyRequestFromData(SurveyRequestData surveyRequestData)
        {
            if (surveyRequestData != null)
            {
                var eBSurveyRequest = new SurveyRequest
                {
                    AccountAddress = surveyRequestData.AccountAddress,
                    AccountCity = surveyRequestData.AccountCity,
                    AccountCode = surveyRequestData.AccountCode,
                    AccountEmail = surveyRequestData.AccountEmail,
                    AccountName = surveyRequestData.AccountName,
                    AccountZip = surveyRequestData.AccountZip,
                    ContactEmail = surveyRequestData.ContactEmail,
                    ContactName = surveyRequestData.ContactName,
                    NumberQuestions = surveyRequestData.NumberQuestions,
                    ProjectDescription = surveyRequestData.ProjectDescription,
                    ProjectNumber = surveyRequestData.ProjectNumber,
                    RequestDescription = surveyRequestData.RequestDescription,
                    RequestID = surveyRequestData.RequestID,
                    RequestNumber = surveyRequestData.RequestNumber,
                    RequestType = surveyRequestData.RequestType,
                    ResourceID = surveyRequestData.ResourceID,
                    SurveyCode = surveyRequestData.SurveyCode,
                    SurveyDescription = surveyRequestData.SurveyDescription,
                    SurveyHeaderID = surveyRequestData.SurveyHeaderID,
                    SurveyStartDate = surveyRequestData.SurveyStartDate,
                    SurveyStarted = surveyRequestData.SurveyStarted,
                    SurveyTypeEnterHours = surveyRequestData.SurveyTypeEnterHours,
                    AccountID = surveyRequestData.AccountID
                };
                return eBSurveyRequest;
            }
            return null;
        }

        /// <summary>
        /// Lists the attachments whose DocumentID equals requestId, selecting ID, file name and
        /// document ID, and maps them to list items.
        /// </summary>
        public async Task<IEnumerable<AttachmentListItem>> GetAttachmentListAsync(Guid requestId)
        {
            var eB = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSSSSurveyAttachments")
            {
                Select = new List<string>() { "ID", "AttachmentFileName", "DocumentID" },
                Filters = new List<IFilter>() { new GuidFilter("DocumentID", requestId) }
            };

            // Toon alleen de actieve versie van de bijlagen als de versie dit ondersteund
            if (_applicationInfo?.ServerInfo.ServerVersion >= 253)
            {
                // When _applicationInfo is null, the null-conditional chain gives null, the
                // comparison is false and this filter is left out.
                eB.Filters.Add(new BoolFilter("and", "ShowActiveVersions", true));
            }

            var attachmentData = await _synergyDataSource.GetListAsync<AttachmentListItemData>(eB.Build(), CancellationTokenSource.Token);

            return ConvertToAttachmentListFromData(attachmentData);
        }

        /// <summary>
        /// Maps each record in turn. A null list gives an empty list.
        /// </summary>
        private IEnumerable<AttachmentListItem> ConvertToAttachmentListFromData(List<AttachmentListItemData> data)
        {
            var attachments = new List<AttachmentListItem>();
            if (data != null)
            {
                foreach (var attachment in data)
                {
                    attachments.Add(ConvertToAttachmentListItemFromData(attachment));
                }
            }
            return attachments;
        }

        /// <summary>
        /// Uses the stored extension with its dots trimmed, e.g. '.pdf' becomes 'pdf'. Otherwise it
        /// takes the text after the last dot of the file name, so 'report.final.pdf' gives 'pdf'
        /// and 'readme' gives an empty extension. A null record maps to null.
        /// </summary>
        private AttachmentListItem ConvertToAttachmentListItemFromData(AttachmentListItemData data)
        {
            if (data != null)
            {
                var attachment = new AttachmentListItem
                {
                    Id = data.ID,
                    DocumentId = data.DocumentID,
                    AttachmentFileName = data.AttachmentFileName
                };

                if (!string.IsNullOrWhiteSpace(data.AttachmentFileExtension))
                {
                    attachment.AttachmentFileExtension = data.AttachmentFileExtension.Trim('.');
                }
                else
                {
                    var splittedFileName = data.AttachmentFileName.Split('.');
                    attachment.AttachmentFileExtension = splittedFileName.Length > 1 ? splittedFileName[splittedFileName.Length - 1] : "";
                }

                return attachment;
            }

            return null;
        }

        /// <summary>
        /// Downloads one attachment by attachmentId through the show-attachment page with
        /// Download=1 and Type=S, passing fileName on to GetFileAsync.
        /// </summary>
        public Task<byte[]> GetAttachmentAsync(Guid requestId, Guid attachmentId, string fileName)
        {
            string endPoint = $"/docs/CSSSShowAttachment.aspx?AttID={attachmentId}&Download=1&Type=S";
            return _synergyDataSource.GetFileAsync(endPoint, fileName, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Copies the whole stream into one array from position 0, so the stream must support
        /// Position and Length and its length must fit in an int. Read may return fewer bytes than
        /// requested, so the loop keeps reading at the offset reached until the buffer is full.
        /// </summary>
        private byte[] StreamToByteArray(Stream stream)
        {
            stream.Position = 0;
            byte[] buffer = new byte[stream.Length];
            int totalBytesRead = 0;

            while (totalBytesRead < stream.Length)
            {
                totalBytesRead += stream.Read(buffer, totalBytesRead, Convert.ToInt32(stream.Length) - totalBytesRead);
            }

            return buffer;
        }

        /// <summary>
        /// Posts all files in one request to the external attachments API with entityType=4, and
        /// returns the GUIDs the data source reports.
        /// </summary>
        public async Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files, Guid? requestId, IUploadProgress progressListener)
        {
            string queryParameter = string.Empty;
            if (requestId.HasValue)
            {
                // entityid is added only when requestId has a value; otherwise the query string
                // carries entityType alone.
                queryParameter = $"&entityid={requestId.Value}";
            }
            return await _externalDataSource.PostEntityImageDataAsync($"api/files/attachments?entityType=4{queryParameter}", fileNames, files, progressListener, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Uploads the stream's bytes under a new GUID and returns that GUID, or null when
        /// UploadBinaryData reports failure.
        /// </summary>
        public async Task<Guid?> UploadAttachment(Stream fileStream, IUploadProgress progressListener)
        {
            Guid? messageId = Guid.NewGuid();
            // The whole file is buffered in memory before the upload starts.
            byte[] data = StreamToByteArray(fileStream);
            if (!await _binaryDataSource.UploadBinaryData(messageId.Value, data, progressListener, CancellationTokenSource))
            {
                messageId = null;
            }
            return messageId;
        }

        public async Task<AttachmentListItem> SaveAttachmentToQuestion(string requestId, Guid attId, Guid messageId, string fileName, string extension, bool isNew)
        {
            JObject obj = new JObject();
            // Braces are removed from the three ID strings, e.g. '{abc}' becomes 'abc'. requestId
            // arrives as a string, so it is cleaned as given.
            JObject joProject = new JObject
            {
                { "MessageID", messageId.ToString().Replace("{","").Replace("}","") },
                { "DocumentID", requestId.Replace("{","").Replace("}","") },
                { "AttachmentsID", attId.ToString().Replace("{","").Replace("}","") },
                { "AttachmentFileName", fileName },
                { "AttachmentFileExtension", extension }
            };
            // The body becomes
            // {"InputMessage":{"MessageID":...,"DocumentID":...,"AttachmentsID":...,"AttachmentFileName":...,"AttachmentFileExtension":...}}.
            obj.Add("InputMessage", joProject);
            // The reply is mapped with the same extension rules used for listed attachments, and a
            // null reply gives null.
            AttachmentListItemData response = await _synergyDataSource.ActionPostAsync<AttachmentListItemData>("/services/calvetro.action.rest.svc/CSSSAttachmentUpdateAction_Process", obj.ToString(), CancellationTokenSource.Token);
            return ConvertToAttachmentListItemFromData(response);
        }

        /// <summary>
        /// Posts the attachment ID to the delete action. It returns true once the call completes;
        /// exceptions from the call propagate, so false is never returned.
        /// </summary>
        public async Task<bool> DeleteAttachment(Guid attachmentId)
        {
            JObject obj = new JObject();
            JObject joProject = new JObject { { "ID", attachmentId.ToString().Replace("{", "").Replace("}", "") } };
            obj.Add("InputMessage", joProject);

            await _synergyDataSource.ActionPostAsync<DeletedAttachment>("/services/calvetro.action.rest.svc/CSSSAttachmentDeleteAction_Process", obj.ToString(), CancellationTokenSource.Token);
            return true;
        }
    }
}
