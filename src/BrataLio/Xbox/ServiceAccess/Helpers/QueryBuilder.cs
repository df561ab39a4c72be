/*
 * Builds a query string pair by pair, putting "&" only between pairs; values are escaped but names
 * are not. For example, Add("q","a b") then Add("n","1") gives q=a%20b&n=1, and a null value
 * throws.
 */
using System;
using System.Text;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public class QueryBuilder
    {
        StringBuilder _sb = new StringBuilder();

        public void Add(string name, string value)
        {
            if (_sb.Length > 0)
            {
                _sb.Append("&");
            }
            _sb.AppendFormat("{0}={1}", name, Uri.EscapeDataString(value));
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }

}
