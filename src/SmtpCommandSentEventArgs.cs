namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told when a command is sent.
    /// </summary>
    public delegate void SmtpCommandSentEventHandler(object sender, SmtpCommandSentEventArgs e);
}
