/*
 * Shows a request's signature in a bar control and lets the user replace it. RedrawSignature binds
 * the control to a request: it sets visibility, height and whether editing is allowed, and loads
 * any stored signature image from the repository. The command opens a full-screen popup seeded
 * with the last strokes. When the popup reports a signature, the control keeps its strokes and
 * image bytes and refreshes the preview. For a request that is not new, it then swaps the stored
 * attachment through SaveSignature and closes the popup. _request must be set by RedrawSignature
 * or SetCurrentRequest before a signature arrives, because the handler reads _request.IsNew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using CyveTix.Synergy.Interfaces;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.ViewModels
{
    public class SignatureBarViewModel : BaseUserControl<SignatureBarView>
    {
        public event EventHandler<ImageSource> UpdatedSignature;

        private IApplicationInfo _appInfo;

        private IRequestRepository _repository;

        private INavigationService _navigationService;
        private Models.Request _request;

        /// <summary>
        /// Strokes last reported by the popup, handed back to it on the next opening so the drawing
        /// can be shown again.
        /// </summary>
        private IEnumerable<IEnumerable<Point>> _strokes;
        private bool _busy;
        private ImageSource _signature;
        public ImageSource Signature
        {
            get { return _signature; }
            set
            {
                if (Equals(_signature, value)) return;
                _signature = value;
                RaisePropertyChanged(() => Signature);
            }
        }

        private bool _isSignatureVisible;
        public bool IsSignatureVisible
        {
            get { return _isSignatureVisible; }
            set
            {
                if (_isSignatureVisible == value)
                {
                    return;
                }

                _isSignatureVisible = value;
                RaisePropertyChanged(() => IsSignatureVisible);
            }
        }

        private bool _isEditSignatureVisible;
        public bool IsEditSignatureVisible
        {
            get { return _isEditSignatureVisible; }
            set
            {
                if (_isEditSignatureVisible == value)
                {
                    return;
                }

                _isEditSignatureVisible = value;
                // The command getter builds a new Command on each read, so bindings are told to
                // fetch it again whenever edit visibility changes.
                RaisePropertyChanged(() => SignatureCommand);
                RaisePropertyChanged(() => IsEditSignatureVisible);
            }
        }

        public string SignatureLabel => Translator.Translate("5395", "Signature");

        private double _controlHeight;

        public double ControlHeight
        {
            get { return _controlHeight; }
            set
            {
                if (_controlHeight == value)
                {
                    return;
                }

                _controlHeight = value;
                RaisePropertyChanged(() => ControlHeight);
            }
        }

        public Stream EditIcon => SvgIconLoader.GetStream(CoreIcons.Edit);

        /// <summary>
        /// Wraps HandleSignature, which does nothing while IsEditSignatureVisible is false.
        /// </summary>
        public ICommand SignatureCommand
        {
            get
            {
                return new Command(HandleSignature);
            }
        }

        /// <summary>
        /// Attachment currently linked to the request, found by RedrawSignature or returned by
        /// SaveSignature; SaveSignature deletes it before uploading a new one.
        /// </summary>
        private AttachmentListItem _currentSignature;
        /// <summary>
        /// Popup view model created on the first opening and reused on later ones.
        /// </summary>
        private SignRequestViewModel _vm;

        public SignatureBarViewModel(IApplicationInfo applicationInfo, IRequestRepository requestRepository, INavigationService navigationService)
        {
            _appInfo = applicationInfo;
            _repository = requestRepository;
            _navigationService = navigationService;
        }

        private void HandleSignature(object obj)
        {
            if (IsEditSignatureVisible)
            {
                var parameter = new SignRequestParameter
                {
                    Strokes = _strokes
                };
                // A fresh parameter is built on each opening, so the subscription belongs to that
                // opening only.
                parameter.SignatureSet += Parameter_SignatureSet;
                if (_vm == null)
                {
                    _vm = new SignRequestViewModel(_navigationService, _repository);
                }

                parameter.Instance = _vm;
                // The reused view model's saving flag is cleared before the popup is shown again.
                _vm.IsSaving = false;
                _navigationService.ShowFullScreenUnClosablePopup<ISignRequestViewModel>(_vm, parameter);
                _vm.SetLandScape();
            }
        }

        private void Parameter_SignatureSet(object sender, SignRequestParameter e)
        {
            // If the popup reports null strokes, this handler changes nothing and does not close
            // the popup.
            if (e.Strokes != null)
            {
                ExecuteIfNotBusy(async () =>
                {
                    try
                    {
                        IsSignatureVisible = e.Strokes.Any();
                        _strokes = e.Strokes;
                        NewSignature = new MemoryStream();
                        IsSignatureVisible = e.Strokes.Any();
                        // The image is copied into a separate stream for upload, whose bytes also
                        // feed the preview.
                        e.Image.CopyTo(NewSignature);
                        NewSignature.Position = 0;
                        _strokes = e.Strokes;
                        // The copied bytes are wrapped anew on every call, so each load of the
                        // preview gets a fresh stream.
                        var image = ((MemoryStream)NewSignature).ToArray();
                        Signature = ImageSource.FromStream(() => new MemoryStream(image));
                    }
                    finally
                    {
                        // Runs even if copying the image failed. For a new request nothing is
                        // uploaded here and the image stays in NewSignature.
                        if (_request.IsNew == false)
                        {
                            try
                            {
                                // A failure is shown to the user and the popup below still closes.
                                // The previous signature may already be deleted.
                                await SaveSignature();
                            }
                            catch (Exception ex)
                            {
                                await Utilities.HandleException(ex);
                            }
                        }

                        // The popup that raised the event is closed through the instance carried
                        // in its parameter.
                        e.Instance?.Close(true);
                    }
                });
            }
        }

        public async Task SaveSignature()
        {
            // The old attachment is removed first, so the request keeps one signature attachment
            // when the upload succeeds.
            if (_currentSignature != null)
            {
                await _repository.DeleteAttachment(_currentSignature.Id);
            }

            // If no id comes back, the new image is not linked to the request.
            var newid = await _repository.UploadAttachment(NewSignature, null);
            if (newid.HasValue)
            {
                // The request's IsNew flag is passed along with the fixed file name and type.
                _currentSignature = await _repository.SaveSignatureToRequest(_request.RequestId, newid.Value, "signature,png", "png", _request.IsNew);
            }
        }

        private SignaturePadView _signatureView;

        public SignaturePadView SignatureView
        {
            get { return _signatureView; }
            set
            {
                if (Equals(_signatureView, value)) return;
                _signatureView = value;
                RaisePropertyChanged(() => SignatureView);
            }
        }

        private Stream _newSignature;

        public Stream NewSignature
        {
            get { return _newSignature; }
            set
            {
                if (Equals(_newSignature, value)) return;
                _newSignature = value;
                RaisePropertyChanged(() => NewSignature);
            }
        }



        /// <summary>
        /// This is async void with a catch-all, so callers cannot await it and any load failure
        /// leaves the control as far as it got.
        /// </summary>
        public async void RedrawSignature(Models.Request currentRequest)
        {
            try
            {
                // Redrawn for another request, the previous request's signature is dropped.
                if (_request?.RequestId != currentRequest.RequestId)
                {
                    _currentSignature = null;
                    Signature = null;
                }
                _request = currentRequest;

                // Default height. It drops to 0 only when the request has no "Signature" property.
                // For example, a request with that property and SignatureCount 0 is shown at 120
                // with no image loaded.
                ControlHeight = 120;
                // The property name match is case-sensitive, unlike the action name check below.
                var sigprop = currentRequest.RequestProperties.FirstOrDefault(p => p.Name.Equals("Signature"));
                if (sigprop != null)
                {
                    IsSignatureVisible = true;
                    if (currentRequest.SignatureCount > 0)
                    {
                        ControlHeight = 120;
                        _currentSignature = await _repository.GetSignatureAsync(currentRequest.RequestId);
                        if (_currentSignature != null)
                        {
                            var fulldata = await _repository.GetAttachmentAsync(currentRequest.RequestId, _currentSignature.Id,
                                _currentSignature.AttachmentFileName);
                            // The byte array is wrapped anew on every call, so each load gets a fresh
                            // stream.
                            Signature = ImageSource.FromStream(() => new MemoryStream(fulldata));
                        }
                    }

                    // Editing is allowed only when the request has a "save" action in any letter
                    // case and the signature property is not read-only. For example, actions
                    // ["Save"] with a writable property give true, and a read-only property gives
                    // false whatever the actions are.
                    IsEditSignatureVisible = currentRequest.Actions.Any(a =>
                        a.Name.Equals("save", StringComparison.OrdinalIgnoreCase) && !sigprop.IsReadOnly);
                }
                else
                {
                    IsSignatureVisible = false;
                    ControlHeight = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only swaps the request used by later saves; visibility, height and the shown image are
        /// left as they are.
        /// </summary>
        internal void SetCurrentRequest(Models.Request currentRequest)
        {
            _request = currentRequest;
        }
    }
}
