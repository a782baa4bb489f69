namespace Oblelor
{
    /// <summary>What came of sending an e-mail.</summary>
    public enum SendMailStatus
    {
        Sended = 0,
        Sent = Sended,
        /// <summary>The recipient has no valid e-mail address.</summary>
        NoEmail = 1,
        /// <summary>The e-mail page could not be read or the mail server refused the message.</summary>
        Error = 2,
    }
}
