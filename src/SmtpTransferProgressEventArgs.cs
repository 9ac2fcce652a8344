namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers receiving transfer progress.
    /// </summary>
    public delegate void SmtpTransferProgressEventHandler(object sender, SmtpTransferProgressEventArgs e);
}
