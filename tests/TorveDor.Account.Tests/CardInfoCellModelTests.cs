/*
 * Tests that a person-link cell opens the contact card when the link has a contact and the account
 * card otherwise. The cell's Id and displayed Value follow that choice: the contact id and job
 * description in one case, the account id and account type description in the other. Tapping
 * passes the cell itself to CellTapped. The xUnit "Forms" collection runs Forms-initialising tests
 * one at a time.
 */
using System;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Helpers.Enums;
using TorveDor.Account.Models.Accounts;
using Xunit;

namespace TorveDor.Account.Tests;

[Collection("Forms")]
public class CardInfoCellModelTests
{
    public CardInfoCellModelTests()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
    }

    [Fact]
    public void APersonLinkOpensTheContactCardWhenItHasAContactAndTheAccountCardOtherwise()
    {
        var accountId = Guid.NewGuid();
        var contactId = Guid.NewGuid();
        CardInfoCellModel tapped = null;
        var asContact = new CardInfoCellModel(new PersonLink { AccountName = "Bright Marine BV", AccountId = accountId, ContactId = contactId, ContactJobDescription = "Buyer", AccountTypeDescription = "Customer" }, "PersonLinks") { CellTapped = c => tapped = c };
        var asAccount = new CardInfoCellModel(new PersonLink { AccountName = "Groot Holding", AccountId = accountId, AccountTypeDescription = "Customer" }, "PersonLinks");

        // TapCommand must call CellTapped with the same cell instance that was tapped.
        asContact.TapCommand.Execute(null);

        Assert.Same(asContact, tapped);
        Assert.Equal(ContactCellAction.ContactCard, asContact.Action);
        Assert.Equal(contactId, asContact.Id);
        Assert.Equal("Buyer", asContact.Value);
        Assert.Equal(ContactCellAction.AccountCard, asAccount.Action);
        Assert.Equal(accountId, asAccount.Id);
        Assert.Equal("Customer", asAccount.Value);
    }
}
