namespace TORTEZA.MessagingHelper
{
    #region class MessageClass
    /// <summary>
    /// One static path is shared by every reader in the process.
    /// </summary>
    public static class MessageClass
    {
        /// <summary>
        ///  The folder where readers write the EML copies and attachments of the mails they read.
        /// </summary>
        public static string TempMailPath;
    }
    #endregion
}
