/*
 * Carries the outcome of one transfer, matched to its request by ObjectId, with the HTTP status,
 * response body and any error text.
 */
using System;

namespace TALDEVAN.Managers.Upload
{
    public class TransferFinishedMessage
    {
        public TransferFinishedMessage(Guid objectId)
        {
            ObjectId = objectId;
        }

        public Guid ObjectId { get; }
        public string TaskDescription { get; set; }

        public int HtmlStatusCode { get; set; }
        public string HtmlResponse { get; set; }
        public string Error { get;  set; }
        /// <summary>
        /// Success depends only on Error being null or empty, so a set Error means failure even
        /// when HtmlStatusCode is 200.
        /// </summary>
        public bool Succeeded => string.IsNullOrEmpty(Error);
    }
}
