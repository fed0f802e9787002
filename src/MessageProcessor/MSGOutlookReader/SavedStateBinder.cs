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
        public override Type BindToType(string p_strAssemblyName, string p_strTypeName)
        {
            List<Type> lstTypes = new List<Type> { typeof(Hashtable), typeof(ArrayList), typeof(Guid) };
            lstTypes.AddRange(Array.FindAll(typeof(Mail).Assembly.GetTypes(), p_objType => p_objType.Namespace == typeof(Mail).Namespace));
            Type objType = lstTypes.Find(p_objType => p_objType.FullName == p_strTypeName);
            if (objType == null)
                throw new SerializationException("A saved reader holds no " + p_strTypeName + ".");
            return objType;
        }
    }
    #endregion
}
