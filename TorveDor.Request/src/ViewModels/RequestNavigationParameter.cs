/*
 * Carries what a request card needs when it opens: the request id and card mode, both fixed at
 * construction, plus an optional follow-up action and a settable view model to return to.
 */
using Action = TorveDor.Request.Models.Action;
using CyveTix.App.ViewModels.BaseClasses;
using System;

namespace TorveDor.Request.ViewModels
{
    public class RequestNavigationParameter
    {
        public RequestNavigationParameter(
            Guid requestId,
            CardMode mode
            )
        {
            RequestId = requestId;
            Mode = mode;
        }

        public RequestNavigationParameter(
           Guid requestId,
           CardMode mode,
           Action nextAction
        ) : this(requestId, mode)
        {
            NextAction = nextAction;
        }

        public Guid RequestId { get; }

        public CardMode Mode { get; }

        public Action NextAction { get; }

        public BaseViewModel BackTo { get; set; }
    }
}
