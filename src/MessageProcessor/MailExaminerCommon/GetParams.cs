using System;

namespace TORTEZA.MailExaminerCommon
{
    #region enum Mode
    public enum Mode
    {
        eComplitNMode,
        eScanMode
    }
    #endregion

    #region class ObjectFilter
    /// <summary>
    ///  The items a host asks for: those sent from StartDate to EndDate.
    /// </summary>
    [Serializable]
    public class ObjectFilter
    {
        public DateTime StartDate = DateTime.MinValue;
        public DateTime EndDate = DateTime.MaxValue;
    }
    #endregion

    #region class GetParams
    /// <summary>
    ///  How the host asks for items: the mode of its run and the filter they must pass.
    /// </summary>
    public class GetParams
    {
        public Mode EnumMode;
        public ObjectFilter ObjectFilter;
    }
    #endregion

    #region class DeSerialiseParams
    /// <summary>
    ///  A saved reader's state file and the folder its mails are written to.
    /// </summary>
    public class DeSerialiseParams
    {
        public string m_strDeserialiseFilePath;
        public string m_strDestinationPath;
    }
    #endregion

    #region Named only
    public class ScanParams { }

    public class AttachFilterOptions { }
    #endregion
}
