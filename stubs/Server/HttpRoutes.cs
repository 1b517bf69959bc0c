// Stand-in for the vendor's web endpoints the program reaches by URL: the support upload, the
// Lightspeed credentials and exchange-agreement services, the Lightspeed OAuth sign-in service
// and the auto-update feeds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace StandInServer
{
    public static class HttpRoutes
    {
        private static readonly object _lock = new object();

        public static void Register(Server server, string data)
        {
            // Issued tokens: request tokens (single use) and access tokens with their user.
            var requestTokens = new Dictionary<string, string>();
            var accessTokens = new Dictionary<string, KeyValuePair<string, XmlElement>>();

            server.RegisterRoute("POST", "/support_upload", (request, body) => SupportUpload(server, data, request, body));
            foreach (var feed in new[] { "prod", "beta", "dev" })
            {
                var file = Path.Combine(data, "update", feed + ".xml");
                server.RegisterRoute("GET", "/update/" + feed + ".xml", (request, body) =>
                    File.Exists(file) ? new HttpReply(200, "text/xml; charset=utf-8", File.ReadAllBytes(file)) : new HttpReply(404, "text/plain", "not found"));
            }
            server.RegisterRoute("POST", "/lightspeed/request_token", (request, body) =>
            {
                string token = NewToken(), secret = NewToken();
                lock (requestTokens)
                {
                    requestTokens[token] = secret;
                }
                return Form("oauth_token=" + token + "&oauth_token_secret=" + secret);
            });
            server.RegisterRoute("POST", "/lightspeed/access_token", (request, body) =>
            {
                var form = ParseForm(body);
                var user = server.FindUser(Value(form, "username"));
                bool issued;
                lock (requestTokens)
                {
                    // The request token is used up by a successful sign-in only.
                    issued = requestTokens.ContainsKey(Value(form, "oauth_token") ?? "") && user != null && user.GetAttribute("PASSWORD") == Value(form, "password")
                        && requestTokens.Remove(Value(form, "oauth_token"));
                }
                if (!issued)
                {
                    return new HttpReply(401, "text/plain", "Invalid");
                }
                string token = NewToken(), secret = NewToken();
                lock (accessTokens)
                {
                    accessTokens[token] = new KeyValuePair<string, XmlElement>(secret, user);
                }
                return Form("oauth_token=" + token + "&oauth_token_secret=" + secret);
            });
            // The reply the program splits: "x!<user> x!<token secret> x!<token> x!<password>".
            server.RegisterRoute("POST", "/credentials", (request, body) =>
            {
                var form = ParseForm(body);
                KeyValuePair<string, XmlElement> grant;
                bool known;
                lock (accessTokens)
                {
                    known = accessTokens.TryGetValue(Value(form, "access_token") ?? "", out grant) && grant.Key == Value(form, "access_token_secret");
                }
                return Form(!known ? "Invalid" : "u!" + grant.Value.GetAttribute("NAME") + " s!" + grant.Key + " t!" + Value(form, "access_token") + " p!" + grant.Value.GetAttribute("PASSWORD"));
            });
            // The exchange agreements a user has signed, "0" when none (exchanges.xml).
            server.RegisterRoute("GET", "/exchanges", (request, body) =>
            {
                var agreements = server.LoadXml("exchanges.xml")?.SelectNodes("USER").Cast<XmlElement>()
                    .FirstOrDefault(u => u.GetAttribute("NAME") == request.QueryString["username"]);
                return Form(agreements == null ? "0" : agreements.GetAttribute("AGREEMENTS"));
            });
        }

        /// <summary>
        /// Multipart form: secret, username and the file part logfile. The secret must match
        /// support_upload.xml; the file is kept in uploads/.
        /// </summary>
        private static HttpReply SupportUpload(Server server, string data, HttpListenerRequest request, byte[] body)
        {
            var fields = new Dictionary<string, string>();
            string fileName = null;
            byte[] file = null;
            foreach (var part in Multipart(request.ContentType, body))
            {
                var name = HeaderParameter(part.Key, "name");
                var partFile = HeaderParameter(part.Key, "filename");
                if (partFile == null)
                {
                    fields[name ?? ""] = Encoding.UTF8.GetString(part.Value);
                }
                else if (name == "logfile")
                {
                    fileName = Path.GetFileName(partFile);
                    file = part.Value;
                }
            }
            string secret;
            fields.TryGetValue("secret", out secret);
            var expected = server.LoadXml("support_upload.xml")?.GetAttribute("SECRET");
            if (string.IsNullOrEmpty(expected) || secret != expected)
            {
                return Result(false, "Invalid secret key.");
            }
            if (file == null || string.IsNullOrEmpty(fileName))
            {
                return Result(false, "No log file was received.");
            }
            string user;
            fields.TryGetValue("username", out user);
            var kept = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + (string.IsNullOrEmpty(user) ? "unknown" : Path.GetFileName(user)) + "_" + fileName;
            lock (_lock)
            {
                Directory.CreateDirectory(Path.Combine(data, "uploads"));
                File.WriteAllBytes(Path.Combine(data, "uploads", kept), file);
            }
            return Result(true, "Thank you. Support received " + fileName + " (" + file.Length + " bytes).");
        }

        /// <summary>
        /// The parts of a multipart/form-data body as (header text, content). Lines may end in
        /// CRLF or LF; the line break before each delimiter belongs to the delimiter.
        /// </summary>
        private static List<KeyValuePair<string, byte[]>> Multipart(string contentType, byte[] body)
        {
            var parts = new List<KeyValuePair<string, byte[]>>();
            var boundary = HeaderParameter(contentType ?? "", "boundary");
            if (string.IsNullOrEmpty(boundary))
            {
                return parts;
            }
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                var headerStart = start + delimiter.Length;
                if (headerStart + 1 < body.Length && body[headerStart] == '-' && body[headerStart + 1] == '-')
                {
                    break;
                }
                headerStart = SkipLineBreak(body, headerStart);
                var next = IndexOf(body, delimiter, headerStart);
                if (next < 0)
                {
                    break;
                }
                var end = next;
                if (end > headerStart && body[end - 1] == '\n')
                {
                    end--;
                    if (end > headerStart && body[end - 1] == '\r')
                    {
                        end--;
                    }
                }
                var crlf = IndexOf(body, new byte[] { 13, 10, 13, 10 }, headerStart);
                var lf = IndexOf(body, new byte[] { 10, 10 }, headerStart);
                int headerEnd, contentStart;
                if (crlf >= 0 && crlf < end && (lf < 0 || crlf < lf))
                {
                    headerEnd = crlf;
                    contentStart = crlf + 4;
                }
                else if (lf >= 0 && lf < end)
                {
                    headerEnd = lf;
                    contentStart = lf + 2;
                }
                else
                {
                    break;
                }
                var content = new byte[Math.Max(0, end - contentStart)];
                Array.Copy(body, contentStart, content, 0, content.Length);
                parts.Add(new KeyValuePair<string, byte[]>(Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart), content));
                start = next;
            }
            return parts;
        }

        /// <summary>A parameter of a header, e.g. name in Content-Disposition or boundary in Content-Type.</summary>
        private static string HeaderParameter(string header, string name)
        {
            foreach (var piece in header.Split(';', '\r', '\n').Select(p => p.Trim()))
            {
                if (piece.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return piece.Substring(name.Length + 1).Trim('"');
                }
            }
            return null;
        }

        private static int SkipLineBreak(byte[] body, int at)
        {
            if (at < body.Length && body[at] == '\r')
            {
                at++;
            }
            return at < body.Length && body[at] == '\n' ? at + 1 : at;
        }

        private static int IndexOf(byte[] body, byte[] pattern, int from)
        {
            for (var i = Math.Max(0, from); i <= body.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && body[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static Dictionary<string, string> ParseForm(byte[] body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                var equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    form[Uri.UnescapeDataString(pair.Substring(0, equals).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                }
            }
            return form;
        }

        private static string Value(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        private static HttpReply Result(bool success, string message)
        {
            return new HttpReply(200, "text/xml; charset=utf-8",
                "<Result><Success>" + (success ? "true" : "false") + "</Success><Message>" + SecurityElement.Escape(message) + "</Message></Result>");
        }

        private static HttpReply Form(string text)
        {
            return new HttpReply(200, "text/plain; charset=utf-8", text);
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
