/*
 * SMTP extension flags stored as a long; All (0x7000F) combines all seven named bits.
 */
using System;

namespace ElbeZa.Net
{
    [Flags()]
    public enum SmtpExtensions : long
    {
        Pipelining = 1,
        Chunking = 2,
        BinaryMime = 4,
        EightBitMime = 8,
        DeliveryStatusNotifications = 0x40000,
        EnhancedStatusCodes = 0x20000,
        EnhancedTurn = 0x10000,
        All = 0x7000F
    }
}
