/*
 * Defines a serializable record holding three strings, an IsServer flag, an Error flag and a
 * Message text. Unlike the two id-based records, it has no integer id, and each property simply
 * wraps a private field under a fixed DataMember name.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.Security.Cryptography;
using Calleria;

namespace ObsaRen
{
    [DataContract]
    public class objTakeBackup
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

        bool m_IsServer;
        /// <summary>
        /// When IsServer is missing from the input, it stays false, the bool default.
        /// </summary>
        [DataMember(Name = "IsServer")]
        public bool IsServer
        {
            get { return m_IsServer; }
            set { m_IsServer = value; }
        }

        bool m_Error;
        /// <summary>
        /// Renaming this property leaves the serialized key unchanged, since the Name given here
        /// sets it.
        /// </summary>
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
