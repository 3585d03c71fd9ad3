/*
 * Keeps the user roles, each holding its users, in one observable collection. The collection is
 * loaded when the object is built, from a binary file in the machine-wide application data folder,
 * and written back either whole by Save or one user at a time by SaveUser. AddNewUser and Delete
 * change the collection in memory and mark roles dirty. ValidateUsers checks it and applies
 * pending password changes, and IsDirty reports whether anything is still unsaved. ReLoadRole and
 * ReLoadUser undo in-memory edits from the file, and Export and Import move the whole collection
 * to and from an XML file chosen in a dialog.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Helper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace IS.Core
{
    public class NewUserRolesManager : Base
    {
        #region  Private Fields
        
        /// <summary>
        /// Full path of the binary roles file, set once in the constructor. Every read and write
        /// uses it, so the loaded data and the saved data always go to the same file.
        /// </summary>
        private string UserManagementFile;

        /// <summary>
        /// Backing store for UserRoles. It can become null if the file holds something other than a
        /// collection of roles, which is why most methods below check it for null.
        /// </summary>
        private ObservableCollection<Role> _UserRoles;

        #endregion        

        #region  Public Properties

        public ObservableCollection<Role> UserRoles
        {
            get { return _UserRoles; }
            set
            {
                // Change notification is raised only when a different collection instance is
                // assigned. Edits made inside the current collection do not call OnChange from
                // here.
                if (_UserRoles == value)
                    return;
                _UserRoles = value;
                OnChange("UserRoles");
            }
        }      
        #endregion

        #region ctor

        public NewUserRolesManager()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The file name includes ApplicationSessionInformation.DisplayVersion, so each
            // displayed version reads and writes its own roles file.
            UserManagementFile = path + "\\BelneLia\\Aspen Operator Training " + ApplicationSessionInformation.DisplayVersion+"\\InstructorStation.dat";

            // Loading happens inside the constructor, so any error from reading or deserializing
            // the file escapes from the constructor itself.
            Load();
        }


        #endregion

        #region  Private Methods

        private void Load()
        {
            if (UserRoles == null)
                UserRoles = new ObservableCollection<Role>();

            // The result replaces whatever was there before. If the file's content is not an
            // ObservableCollection<Role>, the "as" cast gives null and UserRoles becomes null.
            UserRoles = LoadUserRoles();
        }

        private ObservableCollection<Role> LoadUserRoles()
        {
            // A missing or unnamed file is not an error: it yields an empty collection, so a first
            // run starts with no roles.
            if (string.IsNullOrEmpty(UserManagementFile))
                return new ObservableCollection<Role>();

            if (!File.Exists(UserManagementFile))
                return new ObservableCollection<Role>();

            try
            {
                using (FileStream fs = new FileStream(UserManagementFile, FileMode.Open))
                {
                    // The binder limits deserialization to the role, user, primitive and
                    // collection types that IsUserRolesType admits. Any other type named in the
                    // stream stops the read with a SerializationException.
                    BinaryFormatter bf = new BinaryFormatter { Binder = new UserRolesBinder() };

                    ObservableCollection<Role> roles = bf.Deserialize(fs) as ObservableCollection<Role>;

                    return roles;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a rejected type, is rethrown as a plain Exception that
                // carries only the original message.
                throw new Exception(ex.Message);
            }           
        }
        
        /// <summary>
        /// Fills the given collection with two ready-made roles. An administrator role holds one
        /// user whose password comes from User.Scramble. An operators role holds three users with
        /// no password. The three operator users each get the same four GUIDs in UserRole, and the
        /// administrator's list holds those four plus two more.
        /// </summary>
        private void SetUserRoles(ObservableCollection<Role> userRoles)
        {
            // Add ISAdmin
            var rad = new Role()
            {
                ID = new Guid("f3d7558a-48c9-49a7-a9e6-36f821e543a3"),
                Name = "Administrator",
                IsDeletable = true,
                IsAdmin = true,
                ReadOnly = null,
                Hidden = null,
                RoleUsers_Users = new ObservableCollection<User>()
            };
            rad.RoleUsers_Users.Add(new User() { Name = "ISAdmin", LogOnName = "ISAdmin"
                , Status = UserStatus.Active, Password = User.Scramble("DEFAULT_ADMIN_PASSWORD")
                ,UserRole =new List<Guid>{new Guid("2AFA537D-A907-4290-A236-A4E5145B9F07"),
                                            new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"),
                                            new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"),
                                            new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"),
                                            new Guid("BD3A1A38-894F-44E1-860F-A76C93AF1CC7"),
                                            new Guid("7889726d-99a0-43b9-ba53-731e6563b899"), } });
            userRoles.Add(rad);

            // Add the operator role
            var role1 = new Role()
            {
                ID = new Guid("6df358e7-df4f-48e2-9d09-9cbeccf448f3"),
                Name = "Operators",
                IsDeletable = true,
                IsAdmin = false,
                ReadOnly = null,
                Hidden = null,
                RoleUsers_Users = new ObservableCollection<User>()
            };
            role1.RoleUsers_Users.Add(new User() { Name = "Instructor", LogOnName = "Instructor", Status = UserStatus.Active,
                UserRole=new List<Guid> { 
                    new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"), 
                    new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"),  
                    new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"), 
                    new Guid("7889726d-99a0-43b9-ba53-731e6563b899"),}});
            role1.RoleUsers_Users.Add(new User() { Name = "Operator1", LogOnName = "Operator1", Status = UserStatus.Active,
                UserRole = new List<Guid>{ new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"),
                                            new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"), 
                                            new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"), 
                                            new Guid("7889726d-99a0-43b9-ba53-731e6563b899"),}}); 
            role1.RoleUsers_Users.Add(new User() { Name = "Operator2", LogOnName = "Operator2", Status = UserStatus.Active,
                UserRole=new List<Guid>{new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"), 
                                        new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"), 
                                        new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"), 
                                        new Guid("7889726d-99a0-43b9-ba53-731e6563b899"),}});
            userRoles.Add(role1);
        }

       

        #endregion

        #region  Public Methods

        /// <summary>
        /// Matches the role by ID, not by reference, so a copy of the role with the same ID finds
        /// the stored instance. The new user is created with that role's IsAdmin flag and the role
        /// is marked dirty. Guid.Empty means nothing was added, either because no role matched or
        /// because UserRoles is null.
        /// </summary>
        public Guid AddNewUser(Role role)
        {
            if (UserRoles != null)
            {
                var foundRole = UserRoles.Where(r => r.ID.Equals(role.ID)).FirstOrDefault();

                if (foundRole != null)
                {
                    User u = new User(foundRole.IsAdmin);
                    foundRole.RoleUsers_Users.Add(u);
                    foundRole.IsDirty = true;
                    return u.ID;
                }
            }

            return Guid.Empty;
        }

        public void Delete(Role role, User ur)
        {
            if (UserRoles != null)
            {
                var foundRole = UserRoles.Where(r => r.ID.Equals(role.ID)).FirstOrDefault();
                // Removal happens only when the stored role's user list contains this user, so an
                // unknown user leaves the role's dirty flag untouched.
                if (foundRole != null && foundRole.RoleUsers_Users.Contains(ur))
                {
                    foundRole.RoleUsers_Users.Remove(ur);
                    foundRole.IsDirty = true;
                }

                
            }
        }
        
        /// <summary>
        /// Writes the whole collection as namespace-free XML to the chosen file, replacing its
        /// contents. A cancelled dialog or a null collection writes nothing.
        /// </summary>
        public void Export()
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                CheckFileExists = false,
                FileName = "UserRoles",
                Filter = "xml files (*.xml) | *.xml",
                InitialDirectory = ApplicationSessionInformation.ProjectsPath
            };

            bool? result = dlg.ShowDialog();

            if (result == true && UserRoles != null)
            {
                //serialize to string
                string txt = XmlSerializer(UserRoles);

                // The file is written as UTF-16 (Encoding.Unicode), which is the same encoding
                // Import reads with.
                using (var sw = new StreamWriter(dlg.FileName, false, Encoding.Unicode))
                {
                    sw.Write(txt);
                }
            }
        }

        /// <summary>
        /// Replaces the whole in-memory collection with the roles read from an XML file, in the
        /// form Export writes. It returns false when the dialog is cancelled, the file is missing,
        /// or reading fails; read errors are logged rather than thrown.
        /// </summary>
        public bool Import()
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                CheckFileExists = false,
                FileName = "UserRoles",
                Filter = "xml files (*.xml) | *.xml",
                InitialDirectory = ApplicationSessionInformation.ProjectsPath
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                if (!File.Exists(dlg.FileName))
                    return false;

                try
                {
                    using (var sw = new StreamReader(dlg.FileName, Encoding.Unicode))
                    {
                        var serializer = new XmlSerializer(typeof(System.Collections.ObjectModel.ObservableCollection<Role>));
                        // Assigning through the property raises the UserRoles change notice for
                        // the new collection. Nothing is written to the binary file here.
                        UserRoles = (System.Collections.ObjectModel.ObservableCollection<Role>)serializer.Deserialize(sw);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Helper.Injection.WriteLine(ex);
                    return false;
                }             
            }
            else
                return false;
        }

        /// <summary>
        /// Rereads the whole file and swaps the role with this ID for its copy from disk. Any
        /// unsaved edits to that role and its users are lost. Only the first matching position is
        /// replaced.
        /// </summary>
        public void ReLoadRole(Guid roleID)
        {
            var loadRoles = LoadUserRoles();

            if (loadRoles == null || UserRoles == null)
                return;

            var loadRole = loadRoles.Where(r => r.ID.Equals(roleID)).FirstOrDefault();

            for (int i = 0; i < UserRoles.Count; i++)
            {
                if (UserRoles[i].ID == roleID)
                {
                    UserRoles[i] = loadRole;
                    return;
                }
            }
        }

        /// <summary>
        /// Brings one user back to its saved state. If the user exists both in memory and on disk,
        /// the stored copy replaces it. If it exists only in memory, it is removed. If it exists
        /// only on disk, it is appended. The role is marked clean in the last two cases.
        /// </summary>
        public void ReLoadUser(Guid roleID, Guid userID)
        {
            var loadRoles = LoadUserRoles();

            if (loadRoles == null || UserRoles == null)
                return;

            var loadRole = loadRoles.Where(r => r.ID.Equals(roleID)).FirstOrDefault();
            // The method also does nothing when the role is not in the file, such as a role that
            // has never been saved.
            if (loadRole == null)
                return;
            var loadUser = loadRole.RoleUsers_Users.Where(user => user.ID.Equals(userID)).FirstOrDefault();

            for (int i = 0; i < UserRoles.Count; i++)
            {
                Role role = UserRoles[i];
                if (role.ID == roleID)
                {
                    for (int j = 0; j < role.RoleUsers_Users.Count; j++)
                    {
                        if (role.RoleUsers_Users[j].ID == userID)
                        {
                            if (loadUser != null)
                            {
                                role.RoleUsers_Users[j] = loadUser;
                                return;
                            }
                            else
                            {
                                role.RoleUsers_Users.RemoveAt(j);
                                // The dirty flag is cleared here even if the role has other
                                // unsaved changes.
                                role.IsDirty = false;
                                return;
                            }
                        }
                    }

                    if (loadUser != null)
                    {
                        role.RoleUsers_Users.Add(loadUser);
                        role.IsDirty = false;
                        return;
                    }
                    else
                        return;
                }
            }
        }

        /// <summary>
        /// Validate users not empty and logonname not duplicated
        /// </summary>
        /// <returns>true is pass, otherwise, false</returns>
        public bool ValidateUsers()
        {
            // An empty or null collection fails at once with the no-data warning.
            if(UserRoles==null || UserRoles.Count==0)
            {
                MessageBox.Show(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_NO_DATA, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Logon names seen so far, in lower case, gathered across all roles. Because of this a
            // duplicate is caught even when the two users sit in different roles; for example
            // "Op1" in one role and "op1" in another stop at the second one.
            List<string> names = new List<string>();

            foreach (Role role in UserRoles)
            {
                if (role.RoleUsers_Users != null)
                {
                    foreach (User u in role.RoleUsers_Users)
                    {
                        // Checks run per user in this order: name, logon name, duplicate,
                        // password. The first failure shows a message and stops validation.
                        if (string.IsNullOrEmpty(u.Name) || string.IsNullOrEmpty(u.Name.Trim()))
                        {
                            MessageBox.Show(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_USERNAME_EMPTY, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;   //show popup
                        }

                        if (string.IsNullOrEmpty(u.LogOnName) || string.IsNullOrEmpty(u.LogOnName.Trim()))
                        {
                            MessageBox.Show(string.Format(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_LOGONNAME_EMPTY,u.Name), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;   //show popup
                        }

                        if (names.Contains(u.LogOnName.ToLower()))
                        {
                            MessageBox.Show(string.Format(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_EXIST, u.LogOnName), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;   //show popup
                        }

                        // A pending password change is applied only when both entries match. Two
                        // empty entries clear the password, and otherwise SetPassword stores
                        // FakePW1. Users checked before a later failure keep their applied
                        // passwords.
                        if (u.IsPasswordDirty)
                        {
                            if (u.FakePW1 == u.FakePW2)
                            {
                                if (string.IsNullOrEmpty(u.FakePW1))
                                    u.Password = null;
                                else
                                    u.SetPassword(u.FakePW1);

                                u.IsPasswordDirty = false;
                            }
                            else
                            {
                                MessageBox.Show(AOTResource.LOGIN_ERROR_PASSWORD_NOT_MATCH, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Stop);
                                return false;
                            }
                        }

                        names.Add(u.LogOnName.ToLower());
                    }
                }
            }

            // Only the first role flagged IsAdmin is checked. When it is missing or has no users,
            // answering Yes lets validation continue.
            var adminRole = UserRoles.Where(r => r.IsAdmin).FirstOrDefault();
            if (adminRole == null || adminRole.RoleUsers_Users.Count == 0)
            {
                if (MessageBox.Show(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_NO_ADMIN, AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    return false;
            }

            // Reaching here with no names means no role had any users.
            if(names.Count==0)
            {
                MessageBox.Show(AOTResource.MESSAGE_GLOBAL_PROPERTY_USER_ROLES_NO_DATA, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Check there has any dirty item.
        /// </summary>
        /// <returns>true if it contains dirty item, otherwise, false</returns>
        public bool IsDirty()
        {
            if (UserRoles == null || UserRoles.Count == 0)
                return false;


            foreach (Role role in UserRoles)
            {
                if (role != null)
                {
                    if (role.IsDirty)
                        return true;

                    if (role.RoleUsers_Users != null)
                    {
                        foreach (User user in role.RoleUsers_Users)
                        {
                            if (user != null)
                                if (user.IsDirty)
                                    return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Works on a fresh copy read from the file rather than on UserRoles. Only this one user's
        /// changes are written, and unsaved edits to other users in memory stay out of the file.
        /// </summary>
        public bool SaveUser(User currentUser, Role currentRole)
        {
            if (currentUser == null)
                return false;

            var loadRoles = LoadUserRoles();
            if (loadRoles == null)
                return false;

            //find user
            foreach (Role role in loadRoles)
            {
                if (role.RoleUsers_Users != null)
                {
                    foreach (User user in role.RoleUsers_Users)
                    {
                        // Users are matched by ID across every role. The stored user gets the
                        // name, logon name, password and status copied in, even if it sits in a
                        // different role from currentRole.
                        if (user.ID == currentUser.ID)
                        {
                            user.Name = currentUser.Name;
                            user.LogOnName = currentUser.LogOnName;
                            user.Password = currentUser.Password;
                            user.IsDirty = false;
                            user.Status = currentUser.Status;
                            currentUser.IsDirty = false;
                            // loadRoles is not the UserRoles instance, so Save writes the file
                            // without clearing dirty flags in memory. That is why currentUser's
                            // flag is cleared by hand just above.
                            return Save(loadRoles);
                        }
                    }
                }
            }


            //not found, add new
            if (currentRole != null)
            {
                // A user not yet in the file is added, as this same instance, to the stored role
                // with currentRole's ID. When the file has no such role, nothing is written and
                // the method returns false.
                var foundRole = loadRoles.Where(r => r.ID.Equals(currentRole.ID)).FirstOrDefault();
                if (foundRole != null)
                {
                    currentUser.IsDirty = false;
                    foundRole.RoleUsers_Users.Add(currentUser);
                    return Save(loadRoles);
                }
            }
            return false;
        }


        /// <summary>
        /// A null or empty collection returns false without writing, so saving never produces an
        /// empty roles file.
        /// </summary>
        public bool Save(ObservableCollection<Role> us)
        { 
            try
            {
                if (us == null || us.Count == 0)
                    return false;
               
                BinaryFormatter bf = new BinaryFormatter();

                // FileShare.None blocks other opens of the file while it is being written.
                using (Stream s = new FileStream(UserManagementFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    bf.Serialize(s, us);
                }

                if (UserRoles == null || UserRoles.Count == 0)
                    return false;

                // Dirty flags in memory are cleared only when the collection just written is
                // UserRoles itself. Saving another copy, as SaveUser does, leaves them as they
                // are.
                if (!ReferenceEquals(us, UserRoles))
                    return true;

                foreach (Role role in UserRoles)
                {
                    if (role != null)
                    {
                        if (role.IsDirty)
                            role.IsDirty = false;

                        if (role.RoleUsers_Users != null)
                        {
                            foreach (User user in role.RoleUsers_Users)
                            {
                                if (user != null)
                                    if (user.IsDirty)
                                        user.IsDirty = false;
                            }
                        }
                    }
                }
                


                return true;
            }
            catch(Exception ex)
            {
                // A write error is logged and reported as false instead of being thrown.
                Helper.Injection.WriteLine(ex);
                return false;
            }
        }

        #endregion

        #region  Private Methods

        /// <summary>
        /// Serialize Object type
        /// </summary>
        /// <typeparam name="T">Type of the Object which need to be serialized</typeparam>
        /// <param name="serialObject">Object to be serialized</param>
        /// <returns></returns>
        protected string XmlSerializer<T>(T serialObject)
        {
            try
            {
                //Setting empty namespace to XmlSerializerNamespaces so that XmlSeriliaze create xml without Namespace
                var serializerNamespace = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                // The serializer is built from the runtime type of the object, not from T. It
                // therefore also works when the caller passes the value through a base type.
                var serializer = new XmlSerializer(serialObject.GetType());
                // OmitXmlDeclaration drops the leading XML declaration, so the returned string
                // begins with the root element.
                var writerSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 };

                using (var stringWriter = new System.IO.StringWriter())
                {
                    using (var tempWriter = XmlWriter.Create(stringWriter, writerSettings))
                    {
                        serializer.Serialize(tempWriter, serialObject, serializerNamespace);
                        return stringWriter.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// The users file lies in a folder that every user of the machine may write: only the
        /// types that the roles are saved with are read from it.
        /// </summary>
        private sealed class UserRolesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is looked up by its assembly-qualified name. A name that cannot be
                // resolved gives null, which IsUserRolesType rejects.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (!IsUserRolesType(type))
                    throw new SerializationException(string.Format("Type {0} is not part of the user roles.", typeName));
                return type;
            }

            /// <summary>
            /// Decides whether a type may be read from the file. Arrays are judged by their element
            /// type. Role, User, enums, primitives, string and Guid are accepted directly. Generic
            /// types are accepted only as List&lt;&gt; or ObservableCollection&lt;&gt; whose type
            /// arguments all pass the same check in turn. For example, List&lt;Guid&gt; passes,
            /// while Dictionary&lt;string, Role&gt; fails.
            /// </summary>
            private static bool IsUserRolesType(Type type)
            {
                if (type == null)
                    return false;
                if (type.IsArray)
                    return IsUserRolesType(type.GetElementType());
                if (type == typeof(Role) || type == typeof(User) || type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(Guid))
                    return true;
                // Lists, observable collections and the monitor nested in them, of the types above.
                Type definition = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
                // A generic type nested inside another generic type is judged by the outer
                // definition, so a helper type declared inside ObservableCollection<> is treated
                // like the collection itself.
                if (definition != null && definition.IsNested)
                    definition = definition.DeclaringType;
                return (definition == typeof(List<>) || definition == typeof(ObservableCollection<>))
                    && type.GetGenericArguments().All(IsUserRolesType);
            }
        }
        #endregion
    }
}
