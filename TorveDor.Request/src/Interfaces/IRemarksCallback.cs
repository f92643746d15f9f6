/*
 * Receives remark results after upload, with an optional message id and workflow flag, and on
 * completion.
 */
using System;

namespace TorveDor.Request.Interfaces {
    public interface IRemarksCallback {
        void RemarkUploaded(string result, Guid? messageId, bool isWorkflowRemark);
        void RemarkDone(string result);
    }
}
