/*
 * Checks Windows credentials against an LDAP directory, and builds a User with its list of
 * locations from a recordset carried by a UserTransport. AuthenticateWindowsUser binds with the
 * given credentials and then looks up the account by its escaped name. ConstructUser takes the
 * version and call status from the transport, builds a token, blanks the credentials and turns
 * each recordset row into a Location. The two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using EraModels;
using lanbeRia;

namespace EraRestService
{
    public static class UserHelper
    {
        /// <summary>
        /// Validate the username/password against an Active Directory Server
        /// </summary>
        /// <param name="domain"></param>  Alias for Server
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns>TRUE if valid</returns>
        public static bool AuthenticateWindowsUser(string domain, string userName, string password)
        {
            bool ret = false;

            try
            {
                using DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, userName, password);
                // Reading NativeObject forces the bind to the server, so bad credentials or an
                // unreachable server throw here and the catch blocks return false.
                object result = entry.NativeObject;
                ret = true;

                using DirectorySearcher searcher = new DirectorySearcher(entry);
                // The user name goes through EscapeLdapFilterValue before it is placed in the
                // filter, so "a*b" becomes "(SAMAccountName=a\2ab)" and the star is matched
                // literally.
                searcher.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(userName) + ")";
                searcher.PropertiesToLoad.Add("cn");
                SearchResult searchResult = searcher.FindOne();
                // If the bind succeeded but no account has this name, the method returns false
                // even though ret was already set to true.
                if (searchResult == null)
                {
                    return false;
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                // Every exception, whether a directory error or any other, is turned into a false
                // result rather than passed to the caller.
                ret = false;
            }
            catch (System.Exception exc)
            {
                ret = false;
            }

            return ret;
        }

        private static string EscapeLdapFilterValue(string value)
        {
            // A null or empty value is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                // Backslash, star, both parentheses and NUL are each replaced by a backslash and
                // the two hex digits of their character code, so "(x)" becomes "\28x\29"; all
                // other characters are copied as they are.
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }


        /// <summary>
        /// Use the Recordset to Build the User object with LocationGroup list
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="userTransport"></param>
        /// <returns></returns>
        public static User ConstructUser(string userName, string password, UserTransport userTransport)
        {
            User user = null;
            Location location = null;

            List<Location> locationList = null;
            LogHelper.LogInformation("start", false, false);
            ADODB.Recordset rs = userTransport.rsLocations;

            LogHelper.LogInformation("got results into rs", false, false);
            // When the recordset is null or has no rows, the method returns null, so callers must
            // check for it.
            if (rs != null && rs.RecordCount > 0)
            {
                LogHelper.LogInformation("create User", false, false);
                user = new User()
                {
                    UserName = userName,
                    Password = password,
                    Version = userTransport.AppVersion,
                    CallStatus = new CallStatus()
                    {
                        Code = (CallStatus.enumCallStatus)userTransport.CallStatus
                    }
                };
                LogHelper.LogInformation("got new user object", false, false);

                // The token is built while UserName and Password are still set; they are blanked
                // afterwards, so the returned User does not carry them.
                user.AuthToken = TokenHelper.Build(user);
                LogHelper.LogInformation("done token", false, false);

                user.UserName = "";
                user.Password = "";

                locationList = new List<Location>();

                LogHelper.LogInformation("start creating location list", false, false);
                // MoveFirst rewinds the recordset, and the do-while reads at least one row, which
                // the RecordCount check above guarantees exists.
                rs.MoveFirst();
                do
                {
                    LogHelper.LogInformation("create Location", false, false);
                    // Admin is true when ReplicateBinary is positive, so 1 gives true and 0 gives
                    // false.
                    location = new Location()
                    {
                        LocationId = rs.Fields["LocationId"].Value,
                        Code = rs.Fields["LocationCode"].Value.ToString(),
                        Description = rs.Fields["LocationName"].Value.ToString(),
                        GroupId = rs.Fields["GroupId"].Value,
                        UserGroup = rs.Fields["UserGroup"].Value.ToString(),
                        UserLevel = rs.Fields["UserLevel"].Value,
                        Admin = rs.Fields["ReplicateBinary"].Value > 0
                    };
                    LogHelper.LogInformation("add Location to Location list", false, false);
                    locationList.Add(location);
                    rs.MoveNext();

                } while (!rs.EOF);

                LogHelper.LogInformation("add LocationGroup list to User", false, false);

                // The list is attached only after every row has been read.
                user.LocationList = locationList;
                LogHelper.LogInformation("done location/group list", false, false);

            }

            LogHelper.LogInformation("end", false, false);
            return user;
        }

    }
}
