/*
 * A serializable user role with a name, comments, a deletable flag, optional read-only and hidden
 * flags, an admin flag and its member users. Every setter ignores equal values and reports changes
 * through OnChange, and the admin flag also drives the localized display name. The dirty flag is
 * separate state that no setter here touches.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Helper;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace IS.Core
{
    [Serializable]
    public class Role: Base
    {
        /// <summary>
        /// Excluded from both binary and XML serialization, so a deserialized role starts with
        /// IsDirty false; callers must set it themselves because none of the property setters below
        /// do.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        bool _isDirty;

        #region Public Properties       

        private string _Name;
        private string _Comments;

        private bool _IsDeletable;
        private bool? _ReadOnly;
        private bool? _Hidden;

        private bool _IsAdmin;
        
        private ObservableCollection<User> _RoleUsers_Users;

        [XmlIgnore]
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Each new role gets a fresh random ID and is deletable by default; ReadOnly and Hidden
        /// stay null, and RoleUsers_Users stays null until assigned.
        /// </summary>
        public Role()
        {
            ID = System.Guid.NewGuid();
            Name= "New role";
            IsDeletable = true;
        }

        public System.Guid ID { get; set; }
        
        public string Name 
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                OnChange("Name");
            }
        }

        /// <summary>
        /// Depends only on IsAdmin, not on Name: an admin role shows the admin resource string and
        /// any other role shows the operator string, whatever it is called.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (IsAdmin)
                    return AOTResource.GLOBAL_PROPERTY_USER_ROLES_ADMIN;
                else
                    return AOTResource.GLOBAL_PROPERTY_USER_ROLES_OPERATOR;
            }
        }

        public string Comments 
        {
            get { return _Comments; }
            set
            {
                if (_Comments == value)
                    return;
                _Comments = value;
                OnChange("Comments");
            }
        }
        
        public bool IsDeletable 
        {
            get { return _IsDeletable; }
            set
            {
                if (_IsDeletable == value)
                    return;
                _IsDeletable = value;
                OnChange("IsDeletable");
            }
        }
        
        /// <summary>
        /// Nullable comparison treats two nulls as equal, so setting null over null raises no
        /// change.
        /// </summary>
        public bool? ReadOnly 
        {
            get { return _ReadOnly; }
            set
            {
                if (_ReadOnly == value)
                    return;
                _ReadOnly = value;
                OnChange("ReadOnly");
            }
        }
        
        public bool? Hidden 
        {
            get { return _Hidden; }
            set
            {
                if (_Hidden == value)
                    return;
                _Hidden = value;
                OnChange("Hidden");
            }
        }

        public bool IsAdmin 
        {
            get { return _IsAdmin; }
            set
            {
                if (_IsAdmin == value)
                    return;
                _IsAdmin = value;
                OnChange("IsAdmin");
                // DisplayName has no setter of its own, so this second notification is how
                // listeners learn that it changed.
                OnChange("DisplayName");
            }
        }

        public ObservableCollection<User> RoleUsers_Users 
        {
            get { return _RoleUsers_Users; }
            set
            {
                if (_RoleUsers_Users == value)
                    return;
                _RoleUsers_Users = value;
                OnChange("RoleUsers_Users");
            }
        }
        
        
        #endregion
    }
}
