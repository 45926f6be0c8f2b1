/*
 * Defines a serializable record holding three text values, an integer id, an Error flag and a
 * Message text. Every public property wraps a private field and carries a DataMember name, so a
 * DataContractSerializer maps each property to that fixed key.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.Security.Cryptography;
using Calleria;

namespace ObsaRen
{
    /// <summary>
    /// With DataContract present, only members marked DataMember are serialized, so the unmarked m_
    /// fields travel only through their properties.
    /// </summary>
    [DataContract]
    public class objDeleteBackupData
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
        /// <summary>
        /// If this key is absent when the object is read, BackupId stays at the int default of 0.
        /// </summary>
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
