/*
 * A login user record, stored in SQLite keyed by UserName and XML-serializable. Only
 * PasswordEncrypted is persisted; Password encrypts or decrypts through EncryptionManagement on
 * every access. The flags marked Ignore, XmlIgnore and NotMapped exist only at runtime. IsSameUser
 * compares the login identity of two records.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using GenLib.Utils;
using SQLite;

namespace WeighbridgeModule.Model
{
    [System.Serializable]
    public class User
    {
        public string Company { get; set; }
        public string BranchTitles { get; set; }
        public string ServerUrl { get; set; }
        public string SiteNumber { get; set; }

        private string m_userName;
        [SQLite.PrimaryKey]
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        /// <summary>
        /// Not stored anywhere; each get decrypts PasswordEncrypted and each set replaces it.
        /// </summary>
        [NotMapped]
        [XmlIgnore]
        [Ignore]
        public string Password
        {
            get { return EncryptionManagement.DecryptFromBase64(PasswordEncrypted); }
            set { PasswordEncrypted = EncryptionManagement.EncryptToBase64(value); }
        }

        public string PasswordEncrypted { get; set; }

        public bool OfflineAuthenticatedOnly { get; set;}

        [NotMapped]
        [XmlIgnore]
        [Ignore]
        public bool OfflineAuthenticateFirst { get; set; }

        [NotMapped]
        [XmlIgnore]
        [Ignore]
        public bool ServerIsDifferentFromLast { get; set; }

        public DateTime LastLoggedIn { get; set; }

        /// <summary>
        /// Compares company, user name, decrypted password, site and server URL with case-sensitive
        /// ==, so "Admin" and "admin" differ. LastLoggedIn and the runtime flags are not compared,
        /// and a null argument gives false.
        /// </summary>
        public bool IsSameUser(User user)
        {
            if (user == null)
            {
                return false;
            }

            return user.Company == this.Company &&
                   user.UserName == this.UserName &&
                   user.Password == this.Password &&
                   user.SiteNumber == this.SiteNumber &&
                   user.ServerUrl == this.ServerUrl;
        }
    }
}
