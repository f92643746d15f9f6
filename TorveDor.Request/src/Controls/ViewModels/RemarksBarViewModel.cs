/*
 * Shows a request's request and workflow remarks and lets the user open either one in the remark
 * editor. RedrawRemarks stores the request and mode and fills the bound labels. Both commands read
 * the stored request when tapped, so nothing opens before the first redraw. OpenEditor fetches the
 * full text, picks an editor mode and navigates to the editor with this object as the callback.
 * The editor reports back through RemarkUploaded, which writes the text and message id into the
 * request, saves only when the card is in View mode and the request already exists, and then
 * redraws.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.ViewModels
{
    /// <summary>
    /// The request and workflow remarks of a request card. Tapping one opens the remark editor;
    /// a remark added on a card in View mode is saved to the request at once, one added while
    /// editing is saved with the request.
    /// </summary>
    public class RemarksBarViewModel : BaseUserControl<RemarksBarView>, IRemarksCallback
    {
        private readonly string _userName;
        private readonly IRequestRepository _requestRepository;
        private readonly INavigationService _navigationService;
        private Models.Request _request;
        /// <summary>
        /// The mode decides whether an uploaded remark is saved at once; it stays View until
        /// SetMode or RedrawRemarks changes it.
        /// </summary>
        private CardMode _mode = CardMode.View;

        public RemarksBarViewModel(string userName, IRequestRepository requestRepository, INavigationService navigationService)
        {
            _userName = userName;
            _requestRepository = requestRepository;
            _navigationService = navigationService;
            // The lambdas read _request when they run, not when they are built; with no request
            // yet, remarks is null and OpenEditor returns at once.
            RequestRemarksCommand = new Command(async () => await OpenEditor(_request?.RequestRemarks, false, _request?.RequestCommentsFreezed ?? false));
            WorkflowRemarksCommand = new Command(async () => await OpenEditor(_request?.WorkflowRemarks, true, _request?.WorkflowCommentsFreezed ?? false));
        }

        public Stream ChevronRightIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);
        public Stream MandatoryIcon => SvgIconLoader.GetStream(CoreIcons.Mandatory);

        public bool IsRequestRemarksVisible { get; set; }
        public string RequestRemarksLabel { get; set; }
        public string RequestRemarksValue { get; set; }
        public Color RequestRemarksLabelColor { get; set; }
        public bool IsRequestRemarksStatusGlyphVisible { get; set; }

        public bool IsWorkflowRemarksVisible { get; set; }
        public string WorkflowRemarksLabel { get; set; }
        public string WorkflowRemarksValue { get; set; }
        public bool IsWorkflowRemarksStatusGlyphVisible { get; set; }

        public ICommand RequestRemarksCommand { get; }
        public ICommand WorkflowRemarksCommand { get; }

        public void SetMode(CardMode mode)
        {
            // Only stores the mode; the glyphs keep their state until the next RedrawRemarks.
            _mode = mode;
        }

        public void RedrawRemarks(Models.Request request, CardMode mode)
        {
            _request = request;
            _mode = mode;
            // A null request is still stored, but the bound values keep whatever the previous
            // redraw set.
            if (request == null)
            {
                return;
            }

            var requestRemarks = request.RequestRemarks;
            IsRequestRemarksVisible = requestRemarks != null;
            RequestRemarksLabel = requestRemarks?.Caption;
            RequestRemarksValue = requestRemarks?.Value;
            // The glyph shows only outside View mode, when RequestTools reports the property as
            // empty and mandatory; the label turns red along with it.
            IsRequestRemarksStatusGlyphVisible = mode != CardMode.View && RequestTools.RequestPropertyIsEmptyMandatory(requestRemarks);
            RequestRemarksLabelColor = IsRequestRemarksStatusGlyphVisible ? Color.Red : Color.Default;

            var workflowRemarks = request.WorkflowRemarks;
            IsWorkflowRemarksVisible = workflowRemarks != null;
            WorkflowRemarksLabel = workflowRemarks?.Caption;
            WorkflowRemarksValue = workflowRemarks?.Value;
            IsWorkflowRemarksStatusGlyphVisible = mode != CardMode.View && RequestTools.RequestPropertyIsEmptyMandatory(workflowRemarks);
        }

        private async System.Threading.Tasks.Task OpenEditor(RequestProperty<string> remarks, bool isWorkflowRemarks, bool frozen)
        {
            if (remarks == null)
            {
                return;
            }

            // The card's value is the fallback. When the related property holds a non-empty
            // message id, the full text comes from the repository; a failed fetch is reported and
            // the shown value is used instead.
            var fullRemarks = remarks.Value;
            try
            {
                if (remarks.RelatedProperty?.RawValue is Guid messageId && messageId != Guid.Empty)
                {
                    fullRemarks = await _requestRepository.GetRemarks(messageId);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            RemarkEditorMode mode;
            // Frozen wins over read-only or missing rights. Otherwise an empty or null text opens
            // as New and any other text as Normal.
            if (frozen)
            {
                mode = RemarkEditorMode.Frozen;
            }
            else if (remarks.IsReadOnly || remarks.HasNoRights)
            {
                mode = RemarkEditorMode.ReadOnly;
            }
            else
            {
                mode = string.IsNullOrEmpty(fullRemarks) ? RemarkEditorMode.New : RemarkEditorMode.Normal;
            }

            // The card's edit state is passed as _mode != CardMode.View, and this object goes in
            // as the callback that receives the result.
            var parameter = new RemarkEditorParameter(_userName, remarks.Caption, mode, _mode != CardMode.View, _request.UseTimestamp, fullRemarks, isWorkflowRemarks, true, this);
            await _navigationService.NavigateTo<IRemarkEditorViewModel>(parameter);
        }

        public async void RemarkUploaded(string result, Guid? messageId, bool isWorkflowRemark)
        {
            var remarks = isWorkflowRemark ? _request?.WorkflowRemarks : _request?.RequestRemarks;
            if (remarks == null)
            {
                return;
            }

            // The message id goes into the related Guid? property. If there is none, or it has
            // another type, a new one named after the remark plus "ID" replaces it, e.g.
            // RequestRemarks gives RequestRemarksID.
            remarks.Value = result;
            if (remarks.RelatedProperty is RequestProperty<Guid?> related)
            {
                related.Value = messageId;
            }
            else
            {
                remarks.RelatedProperty = new RequestProperty<Guid?> { Name = remarks.Name + "ID", Value = messageId };
            }

            // Only an existing request shown in View mode is saved here; in edit mode or for a new
            // request the change stays on the in-memory request. A null save result keeps the
            // local request.
            if (_mode == CardMode.View && !_request.IsNew)
            {
                try
                {
                    var saved = await _requestRepository.SaveRemarksToRequest(_request.RequestId, remarks);
                    if (saved != null)
                    {
                        _request = saved;
                        RequestCache.SetRequest(saved);
                    }
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }
            }

            // The redraw also runs after a failed save, so the card shows the locally set text.
            RedrawRemarks(_request, _mode);
        }

        public void RemarkDone(string result)
        {
            // Always writes to the request remarks and stores a null message id.
            RemarkUploaded(result, null, false);
        }
    }
}
