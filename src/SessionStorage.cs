/*
 * Saves a user name, password and MSISDN as one line in the application's isolated storage, and
 * reads them back. Store replaces any earlier file. Both methods report failure by returning false
 * instead of throwing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace Caldevan
{
    public class SessionStorage
    {
        const string FILENAME = "SSOCredentials";

        public static bool Store(string username, string password, string msisdn)
        {
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var stream = new IsolatedStorageFileStream(FILENAME, FileMode.Create, store))
                    {
                        using (var writer = new StreamWriter(stream) { AutoFlush = true })
                        {
                            // Null and empty values are written as empty strings, so the line
                            // always holds exactly three fields.
                            username = string.IsNullOrEmpty(username) ? string.Empty : username;
                            password = string.IsNullOrEmpty(password) ? string.Empty : password;
                            msisdn = string.IsNullOrEmpty(msisdn) ? string.Empty : msisdn;
                            // The user name and password are percent-escaped, so a '|' inside them
                            // cannot split a field; for example, "a|b" is stored as "a%7Cb". The
                            // MSISDN is written as it is.
                            writer.Write(string.Format("{0}|{1}|{2}", Uri.EscapeDataString(username), Uri.EscapeDataString(password), msisdn));
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any failure sets all three outputs to null and returns false: a missing file, an empty
        /// file (ReadLine returns null) or fewer than three fields (the index throws).
        /// </summary>
        public static bool Load(out string username, out string password, out string msisdn)
        {
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var stream = new IsolatedStorageFileStream(FILENAME, FileMode.Open, store))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var content = reader.ReadLine().Split(new[] { '|' });
                            username = Uri.UnescapeDataString(content[0]);
                            password = Uri.UnescapeDataString(content[1]);
                            // The MSISDN is not unescaped, which matches Store; any fields after
                            // the third are ignored.
                            msisdn = content[2];
                        }
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                username = null;
                password = null;
                msisdn = null;
                return false;
            }
        }
    }
}
