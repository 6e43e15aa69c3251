/*
 * Tests the users store and login against a SQLite file that each test builds fresh from the
 * Users.sql script beside the test binaries. The test expects UsersRepository to find users by
 * login name regardless of case and surrounding spaces, to keep each permission once, and to list
 * users in a DataTable. LoginService checks a password against a stored user, or takes a user name
 * without one. The built-in admin has an empty password, and sa's password comes from the
 * application settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Common.DB;
using Mono.Data.Sqlite;
using TELLENOR;
using Xunit;

namespace TELLENOR.Tests
{
    public class UsersTests : TestBase
    {
        /// <summary>
        /// A new Users database, made from the shipped schema
        /// </summary>
        public UsersTests()
        {
            // The path is static state read by the repository and the login service, so it is set
            // before the database is built; tests run one at a time, so they don't clash over it.
            ConnectionStringUtils.UsersDBFilePath = Path.Combine(Dir, "Users.mdb");
            using (var conn = new SqliteConnection("Data Source=" + ConnectionStringUtils.UsersDBFilePath))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Users.sql"));
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void UsersAreCreatedUpdatedListedAndDeleted()
        {
            using (var repository = new UsersRepository())
            {
                // The trailing space and capital letter still find the admin user.
                UserDetails admin = repository.Load("Admin ");
                Assert.True(admin.IsAdmin);
                Assert.Equal("", admin.Password);
                // Printing is given twice; the reloaded user is expected to hold it once, in the
                // order given.
                var user = new UserDetails { LoginName = "Ann", Password = "secret", FirstName = "Ann", LastName = "Lee", Comments = "",
                    Permissions = new List<int> { (int)UserPermission.Printing, (int)UserPermission.Printing, (int)UserPermission.Import } };
                repository.CreateNew(user);

                UserDetails loaded = repository.Load("ann");
                Assert.Equal(user.UserId, loaded.UserId);
                Assert.Equal("secret", loaded.Password);
                Assert.Equal(new[] { (int)UserPermission.Printing, (int)UserPermission.Import }, loaded.Permissions);
                Assert.True(loaded.CanPrint && loaded.CanImportData);
                Assert.False(loaded.IsAdmin || loaded.CanExportData || loaded.CanOpenDesigner);

                loaded.LastName = "Smith";
                // Null permissions are saved as none and reload as an empty list, not as null.
                loaded.Permissions = null;
                repository.Update(loaded);
                Assert.Empty(repository.Load("ann").Permissions);
                var table = new DataTable();
                repository.Refresh(table);
                // The table uses display column names such as "Login name"; sa is not listed,
                // though Load finds it.
                Assert.Equal(new object[] { "admin", "ann" }, table.Rows.Cast<DataRow>().Select(r => r["Login name"]).ToArray());
                Assert.Equal("Smith", table.Rows[1]["Last name"]);

                repository.DeleteUser(loaded);
                Assert.Null(repository.Load("ann"));
                UserDetails sa = repository.Load("sa");
                Assert.True(sa.IsAdmin);
                Assert.Equal(ConfigurationManager.AppSettings["SoftwareAdministratorPassword"], sa.Password);

                // The login name is stored trimmed and in lower case, so " Bob " is saved as
                // "bob".
                repository.CreateNew(new UserDetails { LoginName = " Bob ", Password = "", FirstName = "", LastName = "", Comments = "" });
                Assert.Equal("bob", repository.Load("bob").LoginName);
            }
        }

        [Fact]
        public void LoginChecksThePasswordOfAKnownUser()
        {
            LoginService login = LoginService.Instance;

            // A wrong password or an unknown user fails; admin with the empty password succeeds
            // and becomes the current user.
            Assert.False(login.Login("admin", "wrong"));
            Assert.False(login.Login("nobody", ""));
            Assert.True(login.Login("admin", ""));
            Assert.True(login.IsLoggedIn);
            Assert.Equal("admin", login.UserName);
            Assert.True(login.User.CanDeleteRecords);

            // ExternalLogin takes a name with no password, and the test expects that user to have
            // admin rights.
            login.ExternalLogin("operator");
            Assert.Equal("operator", login.UserName);
            Assert.True(login.User.IsAdmin);
        }
    }
}
