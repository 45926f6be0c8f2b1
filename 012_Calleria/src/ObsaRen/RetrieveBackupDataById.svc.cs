/*
 * Declares a serializable record shaped like the delete record: three strings, an integer id, an
 * Error flag and a Message. Each property stores into its own private field, and the DataMember
 * names, not the property names, set the keys that are written and read.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.Security.Cryptography;
using Calleria;


namespace ObsaRen
{
    /// <summary>
    /// Opting in with DataContract means the serializer skips the private fields and reaches them
    /// only through the marked properties.
    /// </summary>
    [DataContract]
    public class objRetrieveBackupData
    {
        string m_PassKey;
        [DataMember(Name = "PassKey")]
        public string PassKey
        {
            get { return m_PassKey; }
            set { m_PassKey = value; }
        }


        string m_EntryKey;
        [DataMember(Name = "EntryKey")]
        public string EntryKey
        {
            get { return m_EntryKey; }
            set { m_EntryKey = value; }
        }


        string m_SystemName;
        [DataMember(Name = "SystemName")]
        public string SystemName
        {
            get { return m_SystemName; }
            set { m_SystemName = value; }
        }

        int m_BackupId;
        [DataMember(Name = "BackupId")]
        public int BackupId
        {
            get { return m_BackupId; }
            set { m_BackupId = value; }
        }

        bool m_Error;
        [DataMember(Name = "Error")]
        public bool Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        string m_Message;
        [DataMember(Name = "Message")]
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

    }


}
