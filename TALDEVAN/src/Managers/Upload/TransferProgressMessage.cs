/*
 * Reports the progress of a transfer identified by ObjectId, with bytes just written, cumulative
 * bytes and expected total; Percentage is set by the sender.
 */
using System;

namespace TALDEVAN.Managers.Upload
{
    public class TransferProgressMessage
    {
        public TransferProgressMessage(Guid objectId)
        {
            ObjectId = objectId;
        }

        public Guid ObjectId { get; }

        public long BytesWritten { get; set; }
        public long TotalBytesExpectedToWrite { get; set; }
        public long TotalBytesWritten { get; set; }

        public float Percentage { get; set; }
    }
}
