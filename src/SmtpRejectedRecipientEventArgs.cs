using System;

namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told when the server refuses a recipient.
    /// </summary>
    public delegate void SmtpRejectedRecipientEventHandler(object sender, SmtpRejectedRecipientEventArgs e);

    /// <summary>
    /// Data for handlers told when the server refuses a recipient.
    /// </summary>
    public class SmtpRejectedRecipientEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the data with the given values.
        /// </summary>
        public SmtpRejectedRecipientEventArgs(string recipient)
        {
            _recipient = recipient;
        }

        /// <summary>
        /// The recipient the server refused.
        /// </summary>
        public string Recipient
        {
            get { return _recipient; }
        }

        private readonly string _recipient;
    }
}
