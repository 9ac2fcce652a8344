using System;

namespace ElbeZa.Net
{
   /// <summary>
   /// Signature for handlers told when the component's state changes.
   /// </summary>
   public delegate void SmtpStateChangedEventHandler(object sender, SmtpStateChangedEventArgs e);

   /// <summary>
   /// Data for handlers told when the component's state changes.
   /// </summary>
   public class SmtpStateChangedEventArgs : EventArgs
   {
      /// <summary>
      /// Creates the data with the given values.
      /// </summary>
      public SmtpStateChangedEventArgs(SmtpState oldState, SmtpState newState)
      {
         _oldState = oldState;
         _newState = newState;
      }

      /// <summary>
      /// The state before the change.
      /// </summary>
      public SmtpState OldState
      {
         get { return _oldState; }
      }

      /// <summary>
      /// The state after the change.
      /// </summary>
      public SmtpState NewState
      {
         get { return _newState; }
      }

      private readonly SmtpState _oldState;
      private readonly SmtpState _newState;
   }
}
