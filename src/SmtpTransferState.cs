/*
 * Transfer phases with None as zero and Sending as two; value one has no name.
 */
namespace ElbeZa.Net
{
    public enum SmtpTransferState
    {
        None = 0,
        Sending = 2
    }
}
