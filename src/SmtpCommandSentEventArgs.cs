using System;

namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told when a command is sent.
    /// </summary>
    public delegate void SmtpCommandSentEventHandler(object sender, SmtpCommandSentEventArgs e);

    /// <summary>
    /// Data for handlers told when a command is sent.
    /// </summary>
    public class SmtpCommandSentEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the data with the given values.
        /// </summary>
        public SmtpCommandSentEventArgs(string command)
        {
            _command = command;
        }

        /// <summary>
        /// The command as sent to the server.
        /// </summary>
        public string Command
        {
            get { return _command; }
        }

        private readonly string _command;
    }
}
