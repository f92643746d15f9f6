/*
 * Tests the request helpers and the new-request loader. NewLeave builds a request with one field
 * of each mandatory kind. The first test checks which fields count as empty for a workflow step
 * and which for a rejection. The second drives BaseRequestLoader against a repository proxy that
 * answers only GetNewRequest. The loader test replaces the static IoC container, so the class sits
 * in the "IoC" collection, and xUnit never runs it in parallel with other classes in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xunit;

namespace TorveDor.Request.Tests;

[Collection("IoC")]
public class RequestWorkflowTests
{
    /// <summary>
    /// Description and StartDate are mandatory, WorkflowRemarks is mandatory only for rejection,
    /// Locked is mandatory but read-only, and AccountName is optional.
    /// </summary>
    private static Models.Request NewLeave()
    {
        var request = new Models.Request { RequestId = Guid.NewGuid(), RequestType = 1, IsNew = true };
        request.Description = new RequestProperty<string> { Name = "Description", IsMandatory = true };
        request.WorkflowRemarks = new RequestProperty<string> { Name = "WorkflowRemarks", IsMandatoryForRejection = true };
        request.RequestProperties.Add(new RequestProperty<DateTime?> { Name = "StartDate", IsMandatory = true });
        request.RequestProperties.Add(new RequestProperty<string> { Name = "Locked", IsMandatory = true, IsReadOnly = true });
        request.RequestProperties.Add(new RequestProperty<string> { Name = "AccountName" });
        return request;
    }

    [Fact]
    public void AStepNeedsTheMandatoryFieldsAndARejectionTheFieldsMandatoryForRejection()
    {
        var request = NewLeave();

        // The names come in order: Description first, then the RequestProperties entries. Locked
        // is mandatory but absent from the list, so read-only fields are never reported. The call
        // without forRejection returns the rejection list.
        Assert.Equal(new[] { "Description", "StartDate" }, RequestTools.GetEmptyMandatoryFields(request, forRejection: false).Select(p => p.Name));
        Assert.Equal(new[] { "WorkflowRemarks" }, RequestTools.GetEmptyMandatoryFields(request).Select(p => p.Name));

        request.Description.Value = "Holiday";
        ((RequestProperty<DateTime?>)request.RequestProperties[0]).Value = new DateTime(2026, 12, 28);
        // Whitespace-only remarks still count as empty, so the step count drops to 0 while the
        // rejection count stays at 1.
        request.WorkflowRemarks.Value = "  ";
        Assert.Equal(0, RequestTools.CountEmptyMandatoryFields(request, false));
        Assert.Equal(1, RequestTools.CountEmptyMandatoryFields(request, true));
    }

    /// <summary>
    /// Answers the repository calls that a test names and refuses any other.
    /// </summary>
    public class Answering : DispatchProxy
    {
        /// <summary>
        /// Answers are keyed by method name alone, so overloads of one method share a single
        /// answer, and each answer gets the call's arguments as passed.
        /// </summary>
        public Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();
        public List<string> Calls { get; } = new List<string>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(targetMethod.Name);
            // Every call is recorded before it is dispatched, refused ones included. A method with
            // no answer throws NotSupportedException, so a test fails at once if the loader calls
            // something it did not set up.
            return Answers.TryGetValue(targetMethod.Name, out var answer) ? answer(args) : throw new NotSupportedException(targetMethod.Name);
        }

        public static T Create<T>(out Answering answering)
        {
            // The generated proxy derives from Answering and sends every interface call to Invoke.
            // That is why the cast through object to Answering succeeds.
            var proxy = DispatchProxy.Create<T, Answering>();
            answering = (Answering)(object)proxy;
            return proxy;
        }
    }

    [Fact]
    public async Task ANewRequestOfTheChosenTypeStartsFromThePrefillAndOpensInTheEditCard()
    {
        IoC.Container = new DryIoc.Container();
        var fresh = NewLeave();
        var requests = Answering.Create<IRequestRepository>(out var answers);
        int? askedType = null;
        // Captures the type the loader asks for and returns the prepared request, so later
        // assertions can check that this same instance was prefilled.
        answers.Answers["GetNewRequest"] = args => { askedType = (int)args[0]; return Task.FromResult(fresh); };
        var attachment = new AttachmentData { FileName = "ticket.pdf", Attachment = new byte[] { 1 } };
        // RequestType selects the type. The lower-case "description" still fills Description.
        // ProjectNumber is added only because AddIfNotExistsInPrefill is set, Ignored is dropped,
        // and the AttachmentData becomes PrefilledAttachment.
        var prefill = new List<object>
        {
            new RequestProperty<int?> { Name = "RequestType", Value = 1 },
            new RequestProperty<string> { Name = "description", Value = "From the calendar" },
            new RequestProperty<DateTime?> { Name = "StartDate", Value = new DateTime(2026, 12, 28) },
            new RequestProperty<string> { Name = "ProjectNumber", Value = "P1", AddIfNotExistsInPrefill = true },
            new RequestProperty<string> { Name = "Ignored", Value = "x" },
            attachment
        };

        // Item1 is the view model type to open and Item2 the request id. The loader also stores
        // the request in RequestCache under that id.
        var card = await new BaseRequestLoader(requests).LoadNewEntityCard(prefill, RequestIdentifier.Request);

        Assert.Equal(1, askedType);
        Assert.Equal(typeof(IRequestCardEditViewModel), card.Item1);
        Assert.Equal(fresh.RequestId, card.Item2);
        Assert.Same(fresh, RequestCache.GetRequest(fresh.RequestId));
        Assert.Equal("From the calendar", fresh.Description.Value);
        Assert.Equal(new DateTime(2026, 12, 28), ((RequestProperty<DateTime?>)fresh.RequestProperties.Single(p => p.Name == "StartDate")).Value);
        Assert.Contains(fresh.RequestProperties, p => p.Name == "ProjectNumber");
        Assert.DoesNotContain(fresh.RequestProperties, p => p.Name == "Ignored");
        Assert.Same(attachment, fresh.PrefilledAttachment);

        // A prefill without a RequestType entry makes the loader throw ArgumentException before it
        // asks the repository for anything.
        await Assert.ThrowsAsync<ArgumentException>(() => new BaseRequestLoader(requests).LoadNewEntityCard(new List<object>(), RequestIdentifier.Request));
    }
}
