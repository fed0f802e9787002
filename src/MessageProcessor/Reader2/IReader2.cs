/*
 * Declares the second reader interface. Every lookup takes a GetParams first, carrying a run mode
 * and a sent-date filter. Six events report the non-mail kinds of item. The item and id types used
 * by those events and methods are empty classes in OtherItems.cs, so they carry no data of their
 * own.
 */
using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;

namespace TORTEZA.Reader.Reader2
{
    #region Delegates

    public delegate void CalendarFound(AppointmentItem p_objAppointment);

    public delegate void ContactFound(ContactItem p_objContact);

    public delegate void TaskFound(TaskItem p_objTask);

    public delegate void NoteFound(NoteItem p_objNote);

    public delegate void JournalFound(JournalItem p_objJournal);

    public delegate void DistributionListFound(DistListItem p_objDistList);

    #endregion

    #region interface IReader2
    /// <summary>
    ///  The second reader interface: each item is asked for with the host's GetParams.
    /// </summary>
    public interface IReader2
    {
        event CalendarFound eventCalendarFound;
        event ContactFound eventContactFound;
        event TaskFound eventTaskFound;
        event NoteFound eventNoteFound;
        event JournalFound eventJournalFound;
        event DistributionListFound eventDistListFound;

        /// <summary>
        /// A filter check over GetParams is shown in SysReader2CommanMethods.applyFilter. A mail
        /// passes when its SentOn lies from StartDate to EndDate, both ends included, and every
        /// mail passes when ObjectFilter is null. The default dates, MinValue and MaxValue, let all
        /// through.
        /// </summary>
        uint GetFolderItems(GetParams p_objGetParams, FolderID p_objFolderIds);
        Mail GetMail(GetParams p_objGetParams, MailID p_objMailId);
        uint GetMailList(GetParams p_objGetParams, MailID[] p_objMailId);
        uint GetContactList(GetParams p_objGetParams, ContactID[] p_objContactIDs);
        uint GetDistributionItemsList(GetParams p_objGetParams, DistributionListID[] p_objMailId);
        uint GetCalendarList(GetParams p_objGetParams, AppointmentID[] p_objCalendarIDs);
        uint GetNoteList(GetParams p_objGetParams, NoteID[] p_objNotesIDs);
        uint GetTaskList(GetParams p_objGetParams, TaskID[] p_objTaskIDs);
        uint GetJournalList(GetParams p_objGetParams, JournalID[] p_objJournalIDs);
        JournalItem GetJournal(GetParams p_objGetParams, JournalID p_objJournalID);
        NoteItem GetNote(GetParams p_objGetParams, NoteID p_objNoteID);
        TaskItem GetTask(GetParams p_objGetParams, TaskID p_objTaskID);
        ContactItem GetContact(GetParams p_objGetParams, ContactID p_objContactID);
        AppointmentItem GetCalendar(GetParams p_objGetParams, AppointmentID p_objCalendarID);
        DistListItem GetDistributionList(GetParams p_objGetParams, DistributionListID p_objDistributionListID);
    }
    #endregion
}
