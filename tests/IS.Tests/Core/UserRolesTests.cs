/*
 * Checks that roles saved to a file are read back by ID, and that a file holding an ArrayList
 * instead makes the reload throw. The manager's private file field is pointed at a temporary file
 * by reflection. The steps run in order: save, swap in a bare role with the same ID, then reload.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IS.Core;
using Xunit;

namespace IS.Tests.Core
{
    /// <summary>
    /// The users file, pointed at a temporary file: the manager is made without its constructor,
    /// which reads the machine-wide one.
    /// </summary>
    public class UserRolesTests
    {
        [Fact]
        public void SavedRolesAreReadBackAndAFileOfOtherTypesIsRefused()
        {
            string file = Path.GetTempFileName();
            try
            {
                var manager = (NewUserRolesManager)FormatterServices.GetUninitializedObject(typeof(NewUserRolesManager));
                typeof(NewUserRolesManager).GetField("UserManagementFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, file);
                var role = new Role { RoleUsers_Users = new ObservableCollection<User> { new User(false) { LogOnName = "op1" } } };
                manager.UserRoles = new ObservableCollection<Role> { role };
                Assert.True(manager.Save(manager.UserRoles));

                // The bare role holds no users, so the assertion below can only pass if the reload
                // fills them from the file.
                manager.UserRoles = new ObservableCollection<Role> { new Role { ID = role.ID } };
                manager.ReLoadRole(role.ID);
                Assert.Equal("op1", manager.UserRoles[0].RoleUsers_Users[0].LogOnName);

                using (var stream = File.Create(file))
                    new BinaryFormatter().Serialize(stream, new ArrayList { role });
                // Assert.Throws matches the exact type, so an exception derived from Exception
                // would fail this test.
                Assert.Throws<Exception>(() => manager.ReLoadRole(role.ID));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
