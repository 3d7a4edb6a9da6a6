/*
 * Attachment mode enum whose only member, SFTP, has the value zero.
 */
namespace TALDEVAN.Models.TransportBooking
{
    public enum AttachmentMode
    {
        SFTP
    }
}
