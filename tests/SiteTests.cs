/*
 * Drives the running web site over HTTP the way a browser does. Browser keeps one cookie jar and
 * the last page and URL. It rebuilds each postback from the inputs and selects scraped off that
 * page, so every call depends on the page the previous call loaded. Clicks are resolved from the
 * rendered Ext.directEvent handlers. The tests cover login, refusal and recovery, menu runs, a
 * question prompt, log off, and the handler's session check, and they read the nginx access log
 * for what the login requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Posts the site's forms as a browser does, keeping its cookies.</summary>
    public class Browser
    {
        /// <summary>
        /// Every path passed to Open is appended to this base; handler calls in the tests also
        /// build on it.
        /// </summary>
        public const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// One container per Browser carries the session cookie from login to later requests. Each
        /// test makes a new Browser, so each starts a fresh session.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// Taken from ResponseUri, so after a redirect it holds the final page. That page is where
        /// the next PostBack is sent.
        /// </summary>
        public string Url { get; private set; }
        public string Page { get; private set; }

        public string Open(string path)
        {
            // Passing a null body makes Send issue a plain GET.
            return Send((HttpWebRequest)WebRequest.Create(Site + path), null);
        }

        /// <summary>Submits the current page's form with the fields it holds, as __doPostBack does.</summary>
        public string PostBack(string target, string argument, string extraParams, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            // Scrapes every input's attributes, HTML-decoding the values. Inputs without a name
            // are skipped, one without a value posts an empty string, and a repeated name keeps
            // the last value seen.
            foreach (Match input in Regex.Matches(Page, "<input ([^>]*)/?>"))
            {
                var attributes = Regex.Matches(input.Groups[1].Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                if (attributes.ContainsKey("name"))
                {
                    form[attributes["name"]] = attributes.ContainsKey("value") ? attributes["value"] : string.Empty;
                }
            }
            // A select posts the value of its option marked selected. If none is marked, the
            // failed match gives an empty value.
            foreach (Match select in Regex.Matches(Page, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            {
                form[select.Groups[1].Value] = Regex.Match(select.Value, "<option value=\"([^\"]*)\" selected").Groups[1].Value;
            }
            // The event fields are set after scraping, so they replace any hidden inputs of the
            // same name on the page.
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = argument;
            form["__extraParams"] = extraParams;
            // Extra fields come as name and value pairs, and they override scraped ones. An odd
            // count throws on the missing value.
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            // Only the values are URL-encoded; names are sent as scraped.
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))));
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return Send(request, body);
        }

        /// <summary>Clicks a button or menu item whose DirectEvent posts back, with its ExtraParams.</summary>
        public string Click(string text, string extraParams = "")
        {
            // Matches the button's value attribute as it appears in the HTML, so callers pass text
            // already HTML-encoded, such as &#39;. Group 1 is the event target between the encoded
            // quotes, and group 2 is the body of the config object.
            Match click = Regex.Match(Page, "value=\"" + Regex.Escape(text) + "\" onclick=\"Ext.directEvent\\(&#39;([^&]+)&#39;,\\{(.*?)\\}\\);");
            Assert.True(click.Success, "no button " + text);
            // Each "name":"value" string pair in the decoded config, with backslash escapes
            // allowed, is unescaped and appended as &name=value. For example, {"a":"x y"} adds
            // "&a=x+y".
            foreach (Match param in Regex.Matches(WebUtility.HtmlDecode(click.Groups[2].Value), "\"(\\w+)\":\"((?:[^\"\\\\]|\\\\.)*)\""))
            {
                extraParams += "&" + param.Groups[1].Value + "=" + WebUtility.UrlEncode(Regex.Unescape(param.Groups[2].Value));
            }
            // Trimming drops the leading & left when the caller passed no extra parameters.
            return PostBack(click.Groups[1].Value, string.Empty, extraParams.TrimStart('&'));
        }

        /// <summary>The scripts the page runs when it loads.</summary>
        public string Scripts
        {
            // Returns the body of the window.onload function, without its first and last newline.
            // If the page has none, the failed match yields an empty string, which several tests
            // expect.
            get { return Regex.Match(Page, "window.onload = function \\(\\) \\{\n(.*?)\n\\};", RegexOptions.Singleline).Groups[1].Value; }
        }

        private string Send(HttpWebRequest request, byte[] body)
        {
            request.CookieContainer = cookies;
            // Sixty seconds allows for slow server work during login and menu runs.
            request.Timeout = 60000;
            if (body != null)
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // GetResponse throws on an error status, so an HTTP failure fails the calling test.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                Url = response.ResponseUri.ToString();
                // Page is replaced on every request; PostBack, Click and Scripts all read the
                // latest one.
                return Page = reader.ReadToEnd();
            }
        }

        public string Login(string type, string host, string password = "PASSWORD_PLACEHOLDER")
        {
            // The login page is loaded first so PostBack has its hidden fields to send back.
            Open("Default.aspx");
            // The screen size rides in the extra parameters; the desktop later shows "screen 1024
            // x 768".
            return PostBack("btnLogin", string.Empty, "Width=1024&Height=768", "txtHost", host, "cmbServerType", type, "txtPassword", password);
        }
    }

    /// <summary>Against the site and the back-end server stand-in (scripts/test.sh starts both).</summary>
    public class SiteTests
    {
        [Fact]
        public void SocketLoginReachesTheDesktop()
        {
            var browser = new Browser();
            // Records the log's length before logging in, so the Seek below reads only the
            // requests this login caused.
            long logged = new FileInfo("/tmp/talrefen-site/nginx-access.log").Length;
            string page = browser.Login("0", "127.0.0.1");

            Assert.EndsWith("/Forms/Desktop.aspx", browser.Url);
            Assert.Contains(">DEMOUSER</span>", page);
            Assert.Contains(">DEMO</span>", page);
            // The desktop shows today's date in dd MMM yyyy form, formatted here with the test
            // process's culture.
            Assert.Contains(">" + DateTime.Today.ToString("dd MMM yyyy") + "</span>", page);
            Assert.Contains("window.setTitle('Unique - 127.0.0.1 - Demo Trading Ltd');", browser.Scripts);
            Assert.Contains("Welcome Demo User, screen 1024 x 768</span>", page);
            Assert.Contains("value=\"Customers\" onclick", page);
            Assert.Contains("value=\"Sales Report\" onclick", page);
            // Single requires "Monthly" to be rendered exactly once.
            Assert.Single(Regex.Matches(page, "value=\"Monthly\""));
            Assert.Contains("value=\"Month Totals\" onclick", page);
            Assert.Contains("Screen Actions", page);
            // FileShare.ReadWrite lets the log be opened while the server still has it open for
            // writing.
            using (var log = new FileStream("/tmp/talrefen-site/nginx-access.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logged, SeekOrigin.Begin);
                string requests = new StreamReader(log).ReadToEnd();
                Assert.Contains("UniqueHandler.ashx?server=127.0.0.1", requests);
                // The handler request carries the server in its query string, but the password
                // must appear nowhere in the logged request lines.
                Assert.DoesNotContain("PASSWORD_PLACEHOLDER", requests);
            }

            // Another session id in the query leaves the desktop on its own session
            Assert.Contains("Welcome Demo User, screen 1024 x 768</span>", browser.Open("Forms/Desktop.aspx?sessionId=other"));
        }

        [Fact]
        public void RefusedLoginsLeaveTheNextLoginFree()
        {
            var browser = new Browser();
            var clock = Stopwatch.StartNew();
            // Two refusals in a row must each return to Default.aspx with the error script. The
            // correct login afterwards must still reach the desktop, all within the 8-second check
            // below.
            for (int i = 0; i < 2; i++)
            {
                browser.Login("0", "127.0.0.1", "wrong");
                Assert.EndsWith("/Default.aspx", browser.Url);
                Assert.Contains("Unable to perform Login", browser.Scripts);
            }
            browser.Login("0", "127.0.0.1");

            Assert.EndsWith("/Forms/Desktop.aspx", browser.Url);
            Assert.Contains("window.setTitle('Unique - 127.0.0.1 - Demo Trading Ltd');", browser.Scripts);
            // A second login from the same Browser to a host the server does not know is refused
            // with this message.
            browser.Login("0", "127.0.0.2");
            Assert.Contains("Unknown Server - 127.0.0.2", browser.Scripts);
            Assert.True(clock.Elapsed.TotalSeconds < 8, "took " + clock.Elapsed);
        }

        [Fact]
        public void MenuRunsShowTheirReplies()
        {
            var browser = new Browser();
            browser.Login("0", "127.0.0.1");

            browser.Click("Customers");
            Assert.StartsWith("loadTab('[CUST.SCREEN]', 'Customers',", browser.Scripts);
            browser.Click("Supplier&#39;s Ledger");
            Assert.StartsWith("loadTab('[SUPP.SCREEN]', 'Supplier\\u0027s Ledger',", browser.Scripts);
            browser.Click("Month End");
            // Progress is reported at 0.5 and then at 1, and the box is hidden straight after the
            // final update.
            Assert.Contains("Ext.Msg.updateProgress(0.5,\"Running Month End\");", browser.Scripts);
            Assert.Contains("Ext.Msg.updateProgress(1,\"Running Month End\");\nExt.Msg.hide();", browser.Scripts);
            // The finished message names sendAck as its callback, which posts the acknowledgement
            // sent below.
            Assert.Contains("\"msg\":\"Program MONTH.END finished\",\"fn\":sendAck", browser.Scripts);
            browser.Click("Broken Report");
            Assert.Contains("\"msg\":\"Report file is missing\"", browser.Scripts);
            // Posting Message.Ack to __Page acknowledges the message, and the reply carries no
            // load scripts.
            browser.PostBack("__Page", "Message.Ack", string.Empty);
            Assert.Equal(string.Empty, browser.Scripts);
            string page = browser.Click("Stock Check");
            // This failure is shown in the status bar with the error style rather than as a
            // message box.
            Assert.Contains("x-status-error-text", page);
            Assert.Contains(">Stock file is locked</span>", page);
        }

        [Fact]
        public void QuestionAnswerReachesTheServer()
        {
            var browser = new Browser();
            // Server type 1 is given an explicit port after the host.
            browser.Login("1", "127.0.0.1:2380");

            browser.Click("Choose Region");
            Assert.StartsWith("Ext.Msg.prompt(\"Question\",\"Which region?\",sendAnswer,", browser.Scripts);
            // The argument is "Question.Answer", then ý, then the answer text, which the server
            // echoes back.
            browser.PostBack("__Page", "Question.Answer\u00fdNorth", string.Empty);
            Assert.Contains("\"msg\":\"You answered: North\"", browser.Scripts);
        }

        [Fact]
        public void LogOffReturnsToTheLoginPage()
        {
            var browser = new Browser();
            browser.Login("0", "127.0.0.1");
            browser.Click("Customers");
            // The session id is taken as the first quoted 36-character run of hex digits and
            // hyphens, the GUID form, in the Customers script.
            string session = Regex.Match(browser.Scripts, "'([0-9a-f-]{36})'").Groups[1].Value;

            browser.Click("Log off");
            Assert.Equal("document.location = '/Default.aspx';", browser.Scripts);
            Assert.Contains("id=\"btnLogin\"", browser.Open("Default.aspx"));
            using (var client = new WebClient())
            {
                // After log off the handler refuses the old id with the same message as an unknown
                // one. The body is a 10-digit length, 5, followed by "Login".
                Assert.Equal("Handler Error - Invalid Session Id - " + session, client.UploadString(Browser.Site + "UniqueHandler.ashx?ReadOnly=1&Session=" + session, "0000000005Login"));
            }
        }

        [Fact]
        public void HandlerRefusesAnUnknownSession()
        {
            using (var client = new WebClient())
            {
                // A bare WebClient sends no session cookie, only the id in the query.
                string reply = client.UploadString(Browser.Site + "UniqueHandler.ashx?ReadOnly=1&Session=unknown", "0000000005Login");
                Assert.Equal("Handler Error - Invalid Session Id - unknown", reply);
            }
        }
    }
}
