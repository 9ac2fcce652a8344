namespace ElbeZa.Net
{
   /// <summary>
   /// Signature for handlers told when the component's state changes.
   /// </summary>
   public delegate void SmtpStateChangedEventHandler(object sender, SmtpStateChangedEventArgs e);
}
