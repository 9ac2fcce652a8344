using System;

namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers receiving transfer progress.
    /// </summary>
    public delegate void SmtpTransferProgressEventHandler(object sender, SmtpTransferProgressEventArgs e);

    /// <summary>
    /// Data for handlers told when transfer progress is reported.
    /// </summary>
    public class SmtpTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the data with the given values.
        /// </summary>
        public SmtpTransferProgressEventArgs(SmtpTransferState state, long bytesTransferred)
        {
            _state = state;
            _bytesTransferred = bytesTransferred;
        }

        /// <summary>
        /// The transfer phase.
        /// </summary>
        public SmtpTransferState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Bytes transferred so far.
        /// </summary>
        public long BytesTransferred
        {
            get { return _bytesTransferred; }
        }

        private readonly SmtpTransferState _state;
        private readonly long _bytesTransferred;
    }
}
