/*
 * A serializable user account with display and logon names, a hashed password, a status and a list
 * of role IDs. Changes to name, logon name, password and status set IsDirty and raise OnChange.
 * The dirty flags and two plain password strings are kept out of serialization, and SetPassword
 * stores the MD5 hash produced by Scramble.
 */
using IS.Helper;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System;
using System.Xml.Serialization;

namespace IS.Core
{
    /// <summary>A user account with its permissions.</summary>
    [Serializable]
    public class User : Base
    {
        [NonSerialized]
        [XmlIgnore]
        private bool _isDirty;

        [NonSerialized]
        [XmlIgnore]
        private bool _isPasswordDirty;

        /// <summary>
        /// Plain strings with no logic in this class; like the dirty flags, they are skipped by
        /// binary and XML serialization and never persist.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private string _fakePW1;

        [NonSerialized]
        [XmlIgnore]
        private string _fakePW2;

        #region  public fields
        private string _Name;
        private string _LogOnName;
        private byte[] _Password;
        private UserStatus _Status;
        private List<Guid> _Role;
        #endregion

        #region  Constructor

        /// <summary>
        /// Both constructors set a fresh ID, default names and Suspended status; this one also
        /// fills UserRole with four fixed role IDs, or six when isAdmin is true.
        /// </summary>
        public User(bool isAdmin)
        {
            ID = Guid.NewGuid();
            Name = "New user";
            LogOnName = "NewUser";
            Status = UserStatus.Suspended;
            UserRole = new List<Guid> { new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"), 
                                        new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"), 
                                        new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"), 
                                        new Guid("7889726d-99a0-43b9-ba53-731e6563b899"), };

            if(isAdmin)
            {
                UserRole.Add(new Guid("2AFA537D-A907-4290-A236-A4E5145B9F07"));
                UserRole.Add(new Guid("BD3A1A38-894F-44E1-860F-A76C93AF1CC7"));
            }
        }

        /// <summary>
        /// Leaves UserRole null until a list is assigned.
        /// </summary>
        public User()
        {
            ID = Guid.NewGuid();
            Name = "New user";
            LogOnName = "NewUser";
            Status = UserStatus.Suspended;
        }

        [XmlIgnore]
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        [XmlIgnore]
        public bool IsPasswordDirty
        {
            get { return _isPasswordDirty; }
            // Setting it true also marks the user dirty; setting it false leaves IsDirty as it is,
            // and SetPassword never sets it.
            set { _isPasswordDirty = value; if (_isPasswordDirty) _isDirty = true; }
        }

        [XmlIgnore]
        public string FakePW1
        {
            get { return _fakePW1; }
            set { _fakePW1 = value; }
        }

        [XmlIgnore]
        public string FakePW2
        {
            get { return _fakePW2; }
            set { _fakePW2 = value; }
        }

        #endregion

        #region  Public Peoperties

        public Guid ID { get; set; }
        public string Name { get { return _Name; } set { if (_Name == value) return; _Name = value; IsDirty = true; OnChange("Name"); } }

        public string LogOnName { get { return _LogOnName; } set { if (_LogOnName == value) return; _LogOnName = value; IsDirty = true; OnChange("LogOnName"); } }

        /// <summary>Hashed password of the user.</summary>
        public byte[] Password { get { return _Password; } set { if (_Password == value) return; _Password = value; IsDirty = true; OnChange("Password"); } }
        public UserStatus Status { get { return _Status; } set { if (_Status == value) return; _Status = value; IsDirty = true; OnChange("Status"); } }

        /// <summary>
        /// Unlike the other setters, assigning a role list does not set IsDirty, and changes made
        /// inside the list raise no notification.
        /// </summary>
        public List<Guid> UserRole { get { return _Role; } set { if (_Role == value) return; _Role = value; OnChange("UserRole"); } }

        #endregion

        #region  Public Methods

        /// <summary>
        /// Scramble returns a new array on each call, and Password compares arrays by reference, so
        /// setting the same password again still marks the user dirty and raises a change.
        /// </summary>
        public void SetPassword(string password)
        {
            Password = Scramble(password);
        }

        #endregion

        #region  Private Methods

        /// <summary>Scrambles the password hashing it.</summary>
        /// <param name="p">The password.</param>
        /// <returns>The hashed password.</returns>
        public static byte[] Scramble(string p)
        {
            // The text becomes bytes through Encoding.Default before hashing, so a stored hash
            // matches only bytes encoded the same way; the result is always 16 bytes, and a null
            // string throws.
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            return md5.ComputeHash(Encoding.Default.GetBytes(p));
        }

        #endregion
    }
}
