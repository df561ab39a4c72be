/*
 * Reports analytic data by requesting a tracking image URL whose query string carries the data.
 * Notify has BuildUrl assemble the query from the AnalyticData, the instance's AccountId and
 * HostName, the console language and the host content size. SendRequest then fires the URL
 * asynchronously and throws the response away. SessionCount is static and shared by every
 * instance; it starts at 1, changes only through SetGASessionCount, and ends every __utma value.
 * The only other state kept between calls is _ticks, which makes each random value differ.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Microsoft.Xbox.Controls;
using Resources;

namespace BrataLio.Xbox.ServiceAccess.Analytics
{
    public class GoogleAnalytics
    {
        /// <summary>
        /// Shared by all instances and written as the last field of every __utma value; it is 1
        /// once the static constructor has run.
        /// </summary>
        static int SessionCount;
        /// <summary>
        /// Added to the clock ticks in GetRandomString, so two calls within the same clock tick
        /// still give different strings.
        /// </summary>
        static long _ticks = 0;

        /// <summary>
        /// When this constructor finishes, SessionCount is 1.
        /// </summary>
        static GoogleAnalytics()
        {
            SessionCount = -1;

            if (SessionCount == -1)
            {
                SessionCount = 1;
            }
        }

        public string AccountId { get; set; }
        public string HostName { get; set; }

        /// <summary>
        /// Zero and negative counts are ignored, so SessionCount never falls below 1.
        /// </summary>
        public static void SetGASessionCount(int count)
        {
            if (count > 0)
                SessionCount = count;
        }

        /// <summary>
        /// The send is asynchronous, so Notify returns before the network work ends and reports no
        /// failure from the response.
        /// </summary>
        public void Notify(AnalyticData data)
        {
            string url = BuildUrl(data);
            SendRequest(url);
        }

        /// <summary>
        /// Maps the console language number to a two-letter code; any unlisted value gives null,
        /// which BuildUrl sends as "-".
        /// </summary>
        static string GetXboxLangAsISOCode()
        {
            int lang = Localization.GetConsoleLanguage();
            string isoCode = null;
            switch (lang)
            {
                case 1:
                    isoCode = "en";
                    break;
                case 4:
                    isoCode = "fr";
                    break;
                case 3:
                    isoCode = "de";
                    break;
                case 6:
                    isoCode = "it";
                    break;
                case 2:
                    isoCode = "ja";
                    break;
                case 7:
                    isoCode = "ko";
                    break;
                case 11:
                    isoCode = "pl";
                    break;
                case 9:
                    isoCode = "pt";
                    break;
                case 12:
                    isoCode = "ru";
                    break;
                case 17:
                    isoCode = "zh";
                    break;
                case 5:
                    isoCode = "es";
                    break;
                case 8:
                    isoCode = "es";
                    break;
                default:
                    isoCode = null;
                    break;
            }
            return isoCode;
        }

        /// <summary>
        /// Parameters are appended in a fixed order, and only the free-form values are escaped; a
        /// null AccountId gives an empty utmac.
        /// </summary>
        string BuildUrl(AnalyticData data)
        {
            StringBuilder url = new StringBuilder("http://www.google-analytics.com/__utm.gif");
            url.Append("?utmwv=4.7.2");
            url.AppendFormat("&utmac={0}", AccountId);
            url.AppendFormat("&utmn={0}", GetRandomString());
            // The event is packed as 5(name*action*label)(value), with missing parts left empty;
            // for example Name "Menu", Action "Open", Label null and Value 3 give 5(Menu*Open*)(3)
            // before escaping, and a null Value gives a trailing ().
            if (data.EventData != null)
            {
                StringBuilder sbEvent = new StringBuilder();
                sbEvent.AppendFormat("5({0}*{1}*{2})",
                    data.EventData.Name ?? String.Empty,
                    data.EventData.Action ?? String.Empty,
                    data.EventData.Label ?? String.Empty
                    );
                if (data.EventData.Value != null)
                {
                    sbEvent.AppendFormat("({0})", data.EventData.Value.Value);
                }
                else
                {
                    sbEvent.Append("()");
                }

                url.AppendFormat("&utme={0}", Uri.EscapeDataString(sbEvent.ToString()));
                url.AppendFormat("&gaq=1");
                url.AppendFormat("&utmt=event");
            }
            url.AppendFormat("&utmcs={0}", "utf-8");
            var lang = GetXboxLangAsISOCode();
            url.AppendFormat("&utmul={0}", lang ?? "-");
            url.AppendFormat("&utmje={0}", "0");
            url.AppendFormat("&utmfl={0}", "-");

            // There are three referrer cases: a missing referrer sends "-", a referrer equal to
            // the request URL (ignoring case) sends 0, and any other referrer is sent escaped.
            if (String.IsNullOrEmpty(data.UrlReferrer))
            {
                url.Append("&utmr=-");
            }
            else if (data.UrlReferrer.Equals(data.RequestUrl,StringComparison.InvariantCultureIgnoreCase))
            {
                url.Append("&utmr=0");
            }
            else
            {

                url.AppendFormat("&utmr={0}", Uri.EscapeDataString(data.UrlReferrer));
            }

            // A null RequestUrl still sends the utmp key, with an empty value.
            if (data.RequestUrl != null)
            {
                url.AppendFormat("&utmp={0}", Uri.EscapeDataString(data.RequestUrl));
            }
            else
            {
                url.AppendFormat("&utmp={0}", String.Empty);
            }
            // With a session, the visitor id and three session timestamps go into __utma. Without
            // one, visitor id 1 and the current time are used for all three timestamps. For
            // example, no session at Unix second 1000 with SessionCount 2 gives
            // __utma=0.1.1000.1000.1000.2; and the whole string is then escaped.
            if (data.Session != null)
            {

                url.AppendFormat("&utmcc={0}", Uri.EscapeDataString(
                    String.Format("__utma={0}.{1}.{2}.{3}.{4}.{5};",
                                                                         0,
                                                                         data.Session.VisitorId,
                                                                         GenerateTimestamp(data.Session.VisitorStartTime),
                                                                         GenerateTimestamp(data.Session.PreviousSessionStartTime),
                                                                         GenerateTimestamp(data.Session.SessionStartTime),
                                                                         SessionCount)));
            }
            else
            {
                var now = GenerateTimestamp(DateTimeOffset.UtcNow);
                url.AppendFormat("&utmcc={0}", Uri.EscapeDataString(
                    String.Format("__utma={0}.{1}.{2}.{3}.{4}.{5};",
                                                                         0,
                                                                         1,
                                                                         now,
                                                                         now,
                                                                         now,
                                                                         SessionCount)));
            }


            if (!String.IsNullOrEmpty(data.PageTitle))
            {
                url.AppendFormat("&utmdt={0}", Uri.EscapeDataString(data.PageTitle));
            }
            if (!String.IsNullOrEmpty(HostName))
            {
                url.AppendFormat("&utmhn={0}", Uri.EscapeDataString(HostName));
            }

            // The screen size is added only when host content exists, and the int casts drop
            // fractional pixels.
            if (Application.Current.Host != null && Application.Current.Host.Content != null)
            {
                url.AppendFormat("&utmsr={0}x{1}",
                                 (int)Application.Current.Host.Content.ActualWidth,
                                 (int)Application.Current.Host.Content.ActualHeight);
            }
            url.AppendFormat("&utmsc={0}", "32-bit");

            return url.ToString();
        }

        /// <summary>
        /// The request object is passed as the async state so the callback can recover it and end
        /// the call. The callback reads the body to the end and disposes it, and it swallows any
        /// exception. An exception thrown by Create or BeginGetResponse itself is not caught here
        /// and reaches the caller of Notify.
        /// </summary>
        static void SendRequest(string url)
        {
            var req = (HttpWebRequest)HttpWebRequest.Create(url);
            req.BeginGetResponse(ar =>
            {
                var request = (HttpWebRequest) ar.AsyncState;
                try
                {
                    using (var resp = request.EndGetResponse(ar))
                    using (var stream = resp.GetResponseStream())
                    using (var sr = new StreamReader(stream))
                    {
                        sr.ReadToEnd();
                    }
                }
                catch
                {
                }
            }, req);
        }

        /// <summary>
        /// For example, a time 90.6 seconds after the epoch yields "91".
        /// </summary>
        static string GenerateTimestamp(DateTimeOffset dateTime)
        {
            // The epoch is taken in UTC, so the device's offset does not shift the result; the
            // seconds are rounded, not truncated.
            TimeSpan timeSpan = dateTime - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            return
                Convert.ToInt64(timeSpan.TotalSeconds)
                    .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Escapes the four marker characters with an apostrophe code and then URI-escapes the
        /// result; null or empty input gives an empty string.
        /// </summary>
        static string EncodeX10(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return String.Empty;
            }
            // The apostrophe is replaced first; otherwise the apostrophes inserted by the later
            // replacements would be turned into "'0". For example, "a*b" becomes "a'2b".
            text = text.Replace("'", "'0");
            text = text.Replace(")", "'1");
            text = text.Replace("*", "'2");
            text = text.Replace("!", "'3");
            text = Uri.EscapeUriString(text);
            return text;
        }

        /// <summary>
        /// Returns the decimal digits of local clock ticks plus a counter that rises on every call.
        /// </summary>
        static string GetRandomString()
        {
            _ticks++; // guarantee different value every time during the same session
            return (DateTime.Now.Ticks + _ticks).ToString();
        }

    }
}
