namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told when the server refuses a recipient.
    /// </summary>
    public delegate void SmtpRejectedRecipientEventHandler(object sender, SmtpRejectedRecipientEventArgs e);
}
