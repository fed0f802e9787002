using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;

namespace TORTEZA.SysReader2Helper
{
    #region enum MailItemType
    public enum MailItemType
    {
        Mail
    }
    #endregion

    #region class SysReader2CommanMethods
    public class SysReader2CommanMethods
    {
        /// <summary>
        ///  Sets p_bIsValid to false when the mail was not sent within the filter's dates.
        /// </summary>
        public void applyFilter(ref bool p_bIsValid, GetParams p_objGetParams, Mail p_objMail, MailItemType p_objItemType)
        {
            ObjectFilter objFilter = p_objGetParams.ObjectFilter;
            if (objFilter != null && (p_objMail.SentOn < objFilter.StartDate || p_objMail.SentOn > objFilter.EndDate))
            {
                p_bIsValid = false;
            }
        }
    }
    #endregion
}
