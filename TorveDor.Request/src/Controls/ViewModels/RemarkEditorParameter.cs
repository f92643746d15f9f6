/*
 * Carries everything the full remark editor reads when it initializes: who is writing, the title,
 * the starting text, the timestamp and label flags, and where the result goes.
 */
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;

namespace TorveDor.Request.Controls.ViewModels
{
    public class RemarkEditorParameter
    {
        public string UserName { get; set; }
        public string Title { get; set; }
        public RemarkEditorMode Mode { get; set; }
        public bool FromEdit { get; set; }
        public bool UseTimeStamp { get; set; }
        public string FullRemarks { get; set; }
        public IRemarksCallback Callback { get; set; }
        public bool IsWorkflowRemarks { get; set; }
        /// <summary>
        /// When true the editor uploads the text before calling back; when false it only returns
        /// the text through the callback.
        /// </summary>
        public bool ForRequest { get; set; }

        /// <summary>
        /// By default the remarks are request remarks that get uploaded, not workflow remarks, and
        /// no callback is notified unless one is passed.
        /// </summary>
        public RemarkEditorParameter(string userName, string title, RemarkEditorMode mode, bool fromEdit, bool useTimeStamp, string fullRemarks, bool isWorkflowRemarks = false, bool forRequest = true, IRemarksCallback callback = null)
        {
            UserName = userName;
            Title = title;
            Mode = mode;
            FromEdit = fromEdit;
            UseTimeStamp = useTimeStamp;
            FullRemarks = fullRemarks;
            Callback = callback;
            IsWorkflowRemarks = isWorkflowRemarks;
            ForRequest = forRequest;
        }
    }

}
