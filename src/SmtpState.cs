/*
 * Eight connection states numbered 0 to 7, with Disconnected as zero.
 */
namespace ElbeZa.Net
{
    public enum SmtpState
    {
        Disconnected = 0,
        Connecting,
        Ready,
        Sending,
        Reading,
        Processing,
        Disposed,
        Pipelining
    }
}
