using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using TORTEZA.SysMessagingItems;

namespace TORTEZA.MsgEngine
{
    #region class SavedStateBinder
    /// <summary>
    ///  Lets DeSerialize make only the types a saved reader holds: a Hashtable of mails, with their
    ///  ids and attachments, and the reader's GUID. Any other type in the file stops the read.
    /// </summary>
    internal class SavedStateBinder : SerializationBinder
    {
        /// <summary>
        /// Only types in the namespace of Mail, plus Hashtable, ArrayList and Guid, may be made
        /// while reading a saved reader.
        /// </summary>
        private static readonly List<Type> m_lstSavedTypes = new List<Type>(
            Array.FindAll(typeof(Mail).Assembly.GetTypes(), p_objType => p_objType.Namespace == typeof(Mail).Namespace))
            { typeof(Hashtable), typeof(ArrayList), typeof(Guid) };

        public override Type BindToType(string p_strAssemblyName, string p_strTypeName)
        {
            // Types are matched by full name only and the assembly name is ignored, so a name
            // saved from another assembly still binds here.
            Type objType = m_lstSavedTypes.Find(p_objType => p_objType.FullName == p_strTypeName);
            if (objType == null)
                throw new SerializationException("A saved reader holds no " + p_strTypeName + ".");
            return objType;
        }
    }
    #endregion
}
