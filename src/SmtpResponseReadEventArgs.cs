using System;

namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told after a server reply is read.
    /// </summary>
    public delegate void SmtpResponseReadEventHandler(object sender, SmtpResponseReadEventArgs e);

    /// <summary>
    /// Data for handlers told when a server reply is read.
    /// </summary>
    public class SmtpResponseReadEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the data with the given values.
        /// </summary>
        public SmtpResponseReadEventArgs(string response)
        {
            _response = response;
        }

        /// <summary>
        /// The reply as read from the server.
        /// </summary>
        public string Response
        {
            get { return _response; }
        }

        private readonly string _response;
    }
}
