/*
 * Declares twelve empty serializable classes, an id type and an item type for each of six non-mail
 * kinds, used as the parameter, return and event types of IReader2; none carries any data.
 */
using System;

namespace TORTEZA.SysMessagingItems
{
    #region Items a mail reader does not read
    // Only named by the IReader2 methods that MSGReader leaves unimplemented.

    [Serializable]
    public class ContactID { }

    [Serializable]
    public class DistributionListID { }

    [Serializable]
    public class AppointmentID { }

    [Serializable]
    public class NoteID { }

    [Serializable]
    public class TaskID { }

    [Serializable]
    public class JournalID { }

    [Serializable]
    public class ContactItem { }

    [Serializable]
    public class DistListItem { }

    [Serializable]
    public class AppointmentItem { }

    [Serializable]
    public class NoteItem { }

    [Serializable]
    public class TaskItem { }

    [Serializable]
    public class JournalItem { }

    #endregion
}
