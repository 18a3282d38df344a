/*
 * Recovers the plain text of a SecureString by wrapping it in a NetworkCredential and reading
 * Password.
 */
using System.Net;
using System.Security;

namespace EVSATOCommon
{
    public static class SecureStringExtensions
    {
        public static string ToRawString(this SecureString secureString)
        {
            return new NetworkCredential(string.Empty, secureString).Password;
        }
    }
}
