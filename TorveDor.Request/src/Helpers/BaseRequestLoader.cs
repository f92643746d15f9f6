/*
 * Opens request cards. It fetches an existing request, or a new one of a given type, from the
 * repository, stores it in RequestCache and returns the card interface type to navigate to. The
 * overloads without an identifier use the Request identifier. A new request gets its prefill
 * values copied in before caching, so the cache holds the prefilled request. The card type is
 * looked up by entity name among the ICalvetroEntity registrations in the container, and
 * DetermineViewModel is the hook that derived loaders override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;

namespace TorveDor.Request.Helpers
{
    /// <summary>
    /// Loads a request by id, or a new one of a chosen type, keeps it in the RequestCache and
    /// tells which card shows it. Modules derive from it to open their own request types in their
    /// own cards; a derived loader that returns null leaves the request unopened.
    /// </summary>
    public class BaseRequestLoader : IEntityLoader<Guid>
    {
        protected readonly IRequestRepository RequestRepository;

        public BaseRequestLoader(IRequestRepository requestRepository)
        {
            RequestRepository = requestRepository;
        }

        public Task<Type> LoadEntityCard(Guid entityId)
        {
            return LoadEntityCard(entityId, RequestIdentifier.Request);
        }

        public async Task<Type> LoadEntityCard(Guid entityId, string identifier)
        {
            var request = await RequestRepository.GetRequest(entityId);
            RequestCache.SetRequest(request);

            // forEditMode is false here, so only a request the repository marks as new opens in
            // the edit card.
            return DetermineViewModel(request, false, identifier);
        }

        public Task<Tuple<Type, Guid>> LoadNewEntityCard(List<object> prefillData)
        {
            return LoadNewEntityCard(prefillData, RequestIdentifier.Request);
        }

        /// <summary>
        /// The prefill data must hold the "RequestType" property; the other properties and a
        /// shared attachment become the new request's starting values.
        /// </summary>
        public async Task<Tuple<Type, Guid>> LoadNewEntityCard(List<object> prefillData, string identifier)
        {
            // A null list becomes empty and then fails the RequestType check below.
            prefillData = prefillData ?? new List<object>();

            var requestTypeProperty = prefillData.OfType<IRequestProperty>().FirstOrDefault(p => "RequestType".Equals(p.Name));
            if (requestTypeProperty?.RawValue == null)
            {
                throw new ArgumentException("The prefill data holds no RequestType.", nameof(prefillData));
            }

            // RawValue goes through Convert.ToInt32, so a numeric string such as "12" works and a
            // non-numeric one throws.
            var request = await RequestRepository.GetNewRequest(Convert.ToInt32(requestTypeProperty.RawValue));
            Prefill(request, prefillData);
            RequestCache.SetRequest(request);

            var type = DetermineViewModel(request, true, identifier);
            // A null card type gives a null result, even though the new request is already cached.
            return type == null ? null : Tuple.Create(type, request.RequestId);
        }

        /// <summary>
        /// New requests and edit mode open the edit card; a calendar request opens the appointment
        /// card and any other the request card, as the app configured those entities.
        /// </summary>
        protected virtual Type DetermineViewModel(Models.Request request, bool forEditMode, string identifier)
        {
            if (request.IsNew || forEditMode)
            {
                return EntityCard("EditRequest") ?? typeof(IRequestCardEditViewModel);
            }

            if (RequestIdentifier.Appointment.Equals(identifier) || request.UseInCalendar)
            {
                // Either an Appointment identifier or a calendar request picks the appointment
                // card. It falls back to the request card when no appointment entity is
                // registered, and both lookups may give null.
                return EntityCard(RequestIdentifier.Appointment) ?? EntityCard(RequestIdentifier.Request);
            }

            return EntityCard(RequestIdentifier.Request);
        }

        private static Type EntityCard(string entityName)
        {
            // Resolves every registered entity on each call and matches EntityName exactly, with
            // case counting. No match, or no card configuration, gives null.
            return IoC.Container.ResolveMany<ICalvetroEntity>()
                .FirstOrDefault(entity => entityName.Equals(entity.EntityName))?.CardConfiguration?.Interface;
        }

        private static void Prefill(Models.Request request, List<object> prefillData)
        {
            foreach (var item in prefillData)
            {
                // Items are handled in list order, so a later attachment replaces an earlier one.
                // RequestType is skipped because it already chose the request type.
                if (item is AttachmentData attachment)
                {
                    request.PrefilledAttachment = attachment;
                }
                else if (item is IRequestProperty property && !"RequestType".Equals(property.Name))
                {
                    var target = FindProperty(request, property.Name);
                    if (target == null)
                    {
                        if (property.AddIfNotExistsInPrefill)
                        {
                            // The prefill object itself is added to the request, not a copy of it.
                            request.RequestProperties.Add(property);
                        }
                    }
                    else if (!target.IsReadOnly)
                    {
                        CopyValue(property, target);
                    }
                }
            }
        }

        private static IRequestProperty FindProperty(Models.Request request, string name)
        {
            // Names match ignoring case, and the fixed properties come first, so Description or a
            // remarks field wins over a same-named entry in RequestProperties. Null fixed
            // properties are skipped.
            var fixedProperties = new IRequestProperty[] { request.Description, request.RequestRemarks, request.WorkflowRemarks };
            return fixedProperties.Concat(request.RequestProperties)
                .FirstOrDefault(p => p != null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static void CopyValue(IRequestProperty source, IRequestProperty target)
        {
            // The value is written through reflection on the target's Value property. A null
            // source value leaves the target's value as it was.
            var valueProperty = target.GetType().GetProperty("Value");
            var value = source.RawValue;
            if (valueProperty != null && value != null)
            {
                // Nullable types are unwrapped, so a long 5 written to an int? Value becomes the
                // int 5 through Convert.ChangeType. A value already of that type is set unchanged.
                var targetType = Nullable.GetUnderlyingType(valueProperty.PropertyType) ?? valueProperty.PropertyType;
                valueProperty.SetValue(target, targetType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, targetType));
            }

            // The display text and description are copied for browse properties, or whenever the
            // source has display text, replacing the target's even when they are null.
            if (source.IsBrowseable || !string.IsNullOrEmpty(source.BrowserDisplayValue))
            {
                target.BrowserDisplayValue = source.BrowserDisplayValue;
                target.BrowserDisplayDescription = source.BrowserDisplayDescription;
            }
        }
    }
}
