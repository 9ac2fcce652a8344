/*
 * A flags type for SMTP options whose only defined value is None (zero).
 */
using System;

namespace ElbeZa.Net
{
    [Flags()]
    public enum SmtpOptions
    {
        None = 0
    }
}
