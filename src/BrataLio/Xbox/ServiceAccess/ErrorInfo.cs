/*
 * Collects an exception, extra text, and a status code and description. ToString joins whichever
 * of them are set into newline-separated text.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public class ErrorInfo
    {
        public Exception Exception { get; set; }
        public string AdditionalInfo { get; set; }
        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }

        public override string ToString()
        {
            // With nothing set, the result is an empty string. Every later part is appended with a
            // leading newline, so when Exception is null the text starts with a newline.
            string toString = string.Empty;

            if (Exception != null)
            {
                toString = Exception.GetType().Name + ": " + Exception.Message;
            }

            if (!String.IsNullOrEmpty(AdditionalInfo))
            {
                toString += "\nAdditional Info: " + AdditionalInfo;
            }

            // A status code of zero counts as unset and is left out.
            if (StatusCode != 0)
            {
                toString += "\nStatus Code: " + StatusCode;
            }

            if (!String.IsNullOrEmpty(StatusDescription))
            {
                toString += "\nStatus Description: " + StatusDescription;
            }

            return toString;
        }
    }
}
