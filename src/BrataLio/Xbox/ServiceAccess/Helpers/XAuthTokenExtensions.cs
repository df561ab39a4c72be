/*
 * Builds an authorization header value by decoding the token bytes as UTF-8 and adding a fixed
 * prefix; a null token or null bytes give null, so callers must handle the case with no header.
 */
using System.Text;
using Microsoft.Xbox.Security.XAuth;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public static class XAuthTokenExtensions
    {
        public static string GetAuthHeaderValue(this XAuthToken token)
        {
            if (token != null)
            {
                byte[] tokenBytes = token.GetBytes();
                if (tokenBytes != null)
                {
                    var byteString = Encoding.UTF8.GetString(tokenBytes, 0,tokenBytes.Length);
                    return "XBL2.0 x=" + byteString;
                }
            }
            
            return null;
        }
    }
}
