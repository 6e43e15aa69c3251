/*
 * Stores application logins and per-user permission numbers in an OLE DB database, encrypting
 * every text field with Triple DES before writing it and decrypting it after reading. The
 * constructor opens one connection kept for the object's life and seeds an admin login with an
 * empty password when the users table is empty. Creating or updating a user writes the user row
 * first, then replaces all of that user's permission rows. Load finds a user by the encrypted,
 * trimmed, lower-cased login name, and falls back to an in-memory "sa" administrator when a
 * password for it is configured.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Common.DB;

namespace TELLENOR
{
    /// <summary>
    /// Holds one open connection from construction until Dispose, so each instance should be
    /// disposed when done.
    /// </summary>
    public class UsersRepository : IDisposable
    {
        /// <summary>
        /// Shared by every command in this class and never reopened, so no method works after
        /// Dispose.
        /// </summary>
        private readonly OleDbConnection conn;

        // note that we can't change this key later, since it would break all existing password ((-:
        private const string EncryptKey = "PLACEHOLDER-3DES-KEY-24B";

        /// <summary>
        /// Its UTF-8 bytes are used directly as the Triple DES key in both Encrypt and Decrypt.
        /// </summary>
        private readonly ILog log = Common.Logger.Instance;

        public UsersRepository()
        {
            // The connection must be open before Initialize, which queries it immediately.
            this.conn = new OleDbConnection(ConnectionStringUtils.ConnectionStringPsw(ConnectionStringUtils.UsersDBFilePath));
            this.conn.Open();

            // ensure the DB is initialized correctly
            Initialize();
        }

        /// <summary>
        /// Initializes the database. Inserts the administrator login if no user exists
        /// </summary>
        private void Initialize()
        {
            int users;
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT([user_id]) FROM TBL_Users";
                users = (int)cmd.ExecuteScalar();
            }

            // Encrypting the empty password still stores text: PKCS7 pads the empty input to one
            // 8-byte block, which becomes 12 Base64 characters.
            if (users == 0)
            {
                // create admin user with EMPTY password
                log.Debug("No users exists. Creating default admin user");
                UserDetails details = new UserDetails();
                details.LoginName = "admin";
                details.Password = "";
                details.FirstName = "admin";
                details.LastName = "admin";
                details.Comments = "Administrator";
                details.IsAdmin = true;
                // CreateNew also reads back the new id and writes permissions; no permission rows
                // are inserted when details.Permissions is null.
                this.CreateNew(details);
            }
        }

        /// <summary>
        /// Fills data into a table with details from all users
        /// </summary>
        public void Refresh(DataTable table)
        {
            // Rows and columns are both cleared, so the table is rebuilt to this layout whatever
            // it held before.
            table.Clear();
            table.Columns.Clear();
            table.Columns.Add("Login name", typeof(string));
            table.Columns.Add("First name", typeof(string));
            table.Columns.Add("Last name", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Admin", typeof(Boolean));

            using (OleDbCommand cmd = conn.CreateCommand())
            {
                // Ordering by user_id gives a stable order, since sorting by the encrypted login
                // names would not follow the readable names.
                cmd.CommandText = "SELECT [login_name], [first_name], [last_name], [comments], [is_admin] FROM TBL_Users ORDER BY [user_id]";

                using (OleDbDataReader dreader = cmd.ExecuteReader())
                {
                    while (dreader.Read())
                    {
                        Object[] rowadding = new Object[5];
                        // Unlike Load, these reads expect non-null text columns; GetString fails
                        // on a database null.
                        rowadding[0] = this.Decrypt(dreader.GetString(0));
                        rowadding[1] = this.Decrypt(dreader.GetString(1));
                        rowadding[2] = this.Decrypt(dreader.GetString(2));
                        rowadding[3] = this.Decrypt(dreader.GetString(3));
                        rowadding[4] = dreader.GetBoolean(4);

                        table.Rows.Add(rowadding);
                    }
                }

            }
        }

        /// <summary>
        /// Permissions are removed before the user row, so no permission rows are left for the
        /// deleted id.
        /// </summary>
        public void DeleteUser(UserDetails login)
        {
            // Delete all the user's permissions
            DeletePermissions(login.UserId);

            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM TBL_Users WHERE [user_id] = @USERID";
                cmd.Parameters.Add("@USERID", OleDbType.Integer).Value = login.UserId;

                int rows = cmd.ExecuteNonQuery();
                // An unknown id deletes nothing and logs 0 rather than failing.
                log.DebugFormat("Deleted {0} rows", rows);
            }
        }

        /// <summary>
        /// Creates a new login
        /// </summary>
        /// <param name="login"></param>
        public void CreateNew(UserDetails login)
        {
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO TBL_Users ([login_name], [password], [first_name], [last_name], [comments], [is_admin]) VALUES (@LOGINNAME, @PWD, @FIRSTNAME, @LASTNAME, @COMMENTS, @ISADMIN)";
                // The name is trimmed and lower-cased before encryption, matching Load and
                // GetUserId; for example " Admin " is stored as the encryption of "admin". OleDb
                // binds parameters by position, so these Add calls must follow the placeholder
                // order in the SQL.
                cmd.Parameters.Add("@LOGINNAME", OleDbType.WChar).Value = Encrypt(login.LoginName.Trim().ToLower());
                // Encrypt needs non-null text, since UTF-8 encoding of a null string throws, so
                // every text field must be set.
                cmd.Parameters.Add("@PWD", OleDbType.WChar).Value = Encrypt(login.Password);
                cmd.Parameters.Add("@FIRSTNAME", OleDbType.WChar).Value = Encrypt(login.FirstName);
                cmd.Parameters.Add("@LASTNAME", OleDbType.WChar).Value = Encrypt(login.LastName);
                cmd.Parameters.Add("@COMMENTS", OleDbType.WChar).Value = Encrypt(login.Comments);
                cmd.Parameters.Add("@ISADMIN", OleDbType.Boolean).Value = login.IsAdmin;

                int rows = cmd.ExecuteNonQuery();
                log.DebugFormat("Inserted {0} rows", rows);
            }

            // The INSERT returns no id, so it is read back by login name, and permission rows can
            // only be written once it is known.
            login.UserId = GetUserId(login.LoginName);

            UpdatePermissions(login);
        }

        /// <summary>
        /// Returns null when no row matches and the "sa" fallback does not apply.
        /// </summary>
        public UserDetails Load(string loginName)
        {
            UserDetails result = null;

            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM TBL_Users WHERE [login_name] = @LOGINNAME";
                // The same normalization and deterministic encryption as CreateNew, so the WHERE
                // compares equal ciphertexts.
                cmd.Parameters.Add("@LOGINNAME", OleDbType.WChar).Value = Encrypt(loginName.Trim().ToLower());

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = new UserDetails();
                        result.UserId = (int)reader["user_id"];
                        result.LoginName = Decrypt((string)reader["login_name"]);
                        // Database nulls are read as empty text before decrypting.
                        result.Password = Decrypt(reader["password"] as string ?? "");
                        result.FirstName = Decrypt(reader["first_name"] as string ?? "");
                        result.LastName = Decrypt(reader["last_name"] as string ?? "");
                        result.Comments = Decrypt(reader["comments"] as string ?? "");
                        result.IsAdmin = (bool)reader["is_admin"]; 
                    }
                    else
                    {
                        log.DebugFormat("User {0} not found", loginName);
                    }
                }
            }

            // Permissions are only read for users found in the table.
            if (result != null) // User found
            {
                // load permissions
                result.Permissions = new List<int>();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM TBL_Permissions WHERE [user_id] = @USERID";
                    cmd.Parameters.Add("@USERID", OleDbType.Integer).Value = result.UserId;

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int enumId = (int)reader["enum_id"];
                            if (!result.Permissions.Contains(enumId)) // To prevent "key already exists" error because sometimes, the DB contained the permissions double
                            {
                                result.Permissions.Add(enumId);
                            }
                        }
                    }
                }
            }

            // The fallback applies only when no row was found, the name is exactly "sa" (not
            // trimmed or lower-cased, unlike the database lookup) and the setting is non-empty.
            // Its password is the plain configured value, its UserId keeps the default, and its
            // permission list is empty.
            string softwareAdministratorPassword = ConfigurationManager.AppSettings["SoftwareAdministratorPassword"];
            if (result == null && loginName == "sa" && !string.IsNullOrEmpty(softwareAdministratorPassword)) // it is for Software administration, when the application's settings give its password
            {
                result = new UserDetails();
                result.LoginName = "sa";
                result.Password = softwareAdministratorPassword;
                result.IsAdmin = true;

                result.FirstName = "sa";
                result.LastName = "sa";
                result.Comments = "sa";
                result.Permissions = new List<int>();
            }

            return result;
        }

        /// <summary>
        /// ECB with a fixed key and no IV maps equal inputs to equal outputs, which is what lets
        /// the login-name lookups compare encrypted values. PKCS7 pads to 8-byte blocks: "admin" (5
        /// bytes) becomes 8 bytes and 12 Base64 characters, while an 8-byte input becomes 16 bytes
        /// and 24 characters.
        /// </summary>
        private string Encrypt(string str)
        {
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = System.Text.UTF8Encoding.UTF8.GetBytes(EncryptKey);
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform cTransform = tdes.CreateEncryptor())
                {
                    byte[] toEncryptArray = System.Text.UTF8Encoding.UTF8.GetBytes(str);
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                    return Convert.ToBase64String(resultArray);
                }
            }
        }

        /// <summary>
        /// Expects Base64 text produced by Encrypt with the same key; other input throws either
        /// when the Base64 is parsed or when the padding is checked.
        /// </summary>
        private string Decrypt(string base64str)
        {
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = System.Text.UTF8Encoding.UTF8.GetBytes(EncryptKey);
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform cTransform = tdes.CreateDecryptor())
                {
                    byte[] toDecryptArray = Convert.FromBase64String(base64str);
                    byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

                    return System.Text.UTF8Encoding.UTF8.GetString(resultArray);
                }
            }
        }

        /// <summary>
        /// The login name is not in the SET list, so it keeps the value it was created with; the
        /// row is matched by UserId.
        /// </summary>
        public void Update(UserDetails login)
        {
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE TBL_Users
                                    SET
                                      [password] = @PASSWORD,
                                      [first_name] = @FIRSTNAME,
                                      [last_name] = @LASTNAME,
                                      [comments] = @COMMENTS,
                                      [is_admin] = @ISADMIN
                                    WHERE [user_id] = @USERID";
                // Parameters are added in the SQL's placeholder order, with @USERID last, because
                // OleDb binds by position.
                cmd.Parameters.Add("@PASSWORD", OleDbType.WChar).Value = Encrypt(login.Password);
                cmd.Parameters.Add("@FIRSTNAME", OleDbType.WChar).Value = Encrypt(login.FirstName);
                cmd.Parameters.Add("@LASTNAME", OleDbType.WChar).Value = Encrypt(login.LastName);
                cmd.Parameters.Add("@COMMENTS", OleDbType.WChar).Value = Encrypt(login.Comments);
                cmd.Parameters.Add("@ISADMIN", OleDbType.Boolean).Value = login.IsAdmin;
                cmd.Parameters.Add("@USERID", OleDbType.Integer).Value = login.UserId;

                int rows = cmd.ExecuteNonQuery();
                log.DebugFormat("Updated {0} rows", rows);
            }

            // Update permissions
            UpdatePermissions(login);
        }

        /// <summary>
        /// Replaces the whole set: existing rows go first, so a null Permissions list leaves the
        /// user with none.
        /// </summary>
        public void UpdatePermissions(UserDetails login)
        {
            DeletePermissions(login.UserId);
            AddPermissions(login.UserId, login.Permissions);
        }

        private void AddPermissions(int userId, List<int> permissionList)
        {
            if (permissionList != null)
            {
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO TBL_Permissions([user_id], [enum_id]) VALUES (@USERID, @ENUMID)";
                    cmd.Parameters.Add("@USERID", OleDbType.Integer).Value = userId;
                    // The placeholder value lets the parameter exist before Prepare; each loop
                    // pass overwrites it.
                    cmd.Parameters.Add("@ENUMID", OleDbType.Integer).Value = 0;
                    cmd.Prepare();

                    int rows = 0;
                    // A duplicated number inserts duplicate rows, which Load drops when reading.
                    foreach (int enumId in permissionList)
                    {
                        cmd.Parameters["@ENUMID"].Value = enumId;
                        rows += cmd.ExecuteNonQuery();
                    }
                    log.DebugFormat("Added {0} rows", rows);
                }
            }

        }

        /// <summary>
        /// Requires an existing user: with no match ExecuteScalar returns null, and unboxing null
        /// to int throws.
        /// </summary>
        private int GetUserId(string loginName)
        {
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT [user_id] FROM TBL_Users WHERE [login_name] = @LOGINNAME";
                cmd.Parameters.Add("@LOGINNAME", OleDbType.WChar).Value = Encrypt(loginName.Trim().ToLower());

                return (int)cmd.ExecuteScalar();
            }
        }

        private void DeletePermissions(int userId)
        {
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM TBL_Permissions WHERE [user_id] = @USERID";
                cmd.Parameters.Add("@USERID", OleDbType.Integer).Value = userId;

                int rows = cmd.ExecuteNonQuery();
                log.DebugFormat("Deleted {0} rows", rows);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the shared connection; the instance cannot run further queries afterwards.
        /// </summary>
        public void Dispose()
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
                GC.SuppressFinalize(conn);
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
