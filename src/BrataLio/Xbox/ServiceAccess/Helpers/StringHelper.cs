/*
 * Appends name=value with "?" when the URL has none, and "&" otherwise, escaping neither; for
 * example "x?a=1".AddQueryValue("b","2") gives "x?a=1&b=2".
 */
namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public static class StringHelper
    {
        public static string AddQueryValue(this string url,string name,string value)
        {
            return url+
                   string.Format(url.Contains("?")
                                     ? "&{0}={1}"
                                     : "?{0}={1}",
                                 name,
                                 value);
        }
    }
}
