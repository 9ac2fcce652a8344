namespace ElbeZa.Net
{
    /// <summary>
    /// Signature for handlers told after a server reply is read.
    /// </summary>
    public delegate void SmtpResponseReadEventHandler(object sender, SmtpResponseReadEventArgs e);
}
