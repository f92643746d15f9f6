/*
 * Offers "Create an expense claim" as an open-in target for incoming attachments. It reads the
 * ExpenseClaimRequestType setting, and only when that parses to a non-negative integer does it
 * resolve the loader registered under the "Expense" key. It asks that loader for a new entity card
 * seeded with the request type and the first attachment. It then navigates to the returned target
 * in New card mode. Authentication failures and other exceptions from loading or navigating are
 * passed to the shared Utilities handlers.
 */
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.Exceptions;
using TorveDor.Expense.Constants;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace TorveDor.Expense
{
    public class ExpenseOpenInHandler : IOpenInHandler
    {
        private readonly CyveTix.Synergy.Interfaces.IApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;

        public ExpenseOpenInHandler(INavigationService navigationService, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
        }

        public string Identifier => "Expense";

        public string Title => Translator.Translate("43801", "Create an expense claim");

        public Stream Icon => SvgIconLoader.GetStream(GetType(), ExpenseIcons.Expense);

        public bool IsAvailable => true;

        /// <summary>
        /// Being async void, callers cannot await this, so errors from loading and navigation are
        /// handled inside the try block below.
        /// </summary>
        public async void OpenAttachments(List<AttachmentData> attachments)
        {
            var attachmentsToUpload = new List<object> { attachments.FirstOrDefault() };
            var navigationPage = ((CalvetroApplication)Application.Current).NavigationPage.Navigation;
            if (_navigationService != null)
            {
                // -1 means "no usable setting": a missing, empty or non-numeric value leaves it at
                // -1 and nothing happens. For example, "12" gives 12 and "abc" gives -1.
                var requestType = -1;
                if (_applicationInfo.SynergySettings["ExpenseClaimRequestType"]?.Value != null
                    && !string.IsNullOrEmpty(_applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString()))
                {
                    requestType = int.TryParse(_applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString(), out var parsedRequestType) ? parsedRequestType : -1;
                }

                if (requestType >= 0)
                {
                    var loader = DryIoc.Resolver.Resolve<IEntityLoader<System.Guid>>(IoC.Container, "Expense");

                    var requestTypeProperty = new RequestProperty<int?>
                    {
                        Value = requestType,
                        Name = "RequestType"
                    };

                    try
                    {
                        // Item1 is handed to NavigateTo and Item2 goes into the navigation
                        // parameter; a null card skips navigation.
                        var newEntityCard = await loader.LoadNewEntityCard(new List<object>
                        {
                            requestTypeProperty,
                            attachments.FirstOrDefault(),
                        }, "Expense");

                        if (newEntityCard != null)
                        {
                            var parameter = new RequestNavigationParameter(newEntityCard.Item2, CardMode.New);
                            await _navigationService.NavigateTo(newEntityCard.Item1, parameter);
                        }
                    }
                    catch (CalvetroAuthenticationException ex)
                    {
                        // This catch comes before the general one, so authentication failures get
                        // their own handling instead of the generic handler.
                        await Utilities.HandleAuthenticationException(ex);
                    }
                    catch (System.Exception exc)
                    {
                        await Utilities.HandleException(exc);
                    }
                }
            }
        }
    }
}
