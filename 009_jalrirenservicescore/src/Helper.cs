/* Helper
 * Variety of popular helpers
 */

using System;
using System.Net;
using System.Net.Mail;

namespace jalriren.services.core
{
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Web;
    using System.Web.SessionState;
    using Settings = jalriren.biz.Settings;

    /// <summary>
    /// Static utilities shared by the services: thread number formatting, HTML e-mail alerts to the
    /// support address, configuration section protection, lap timing, a self-contained HttpContext
    /// with session, ASCII filtering, and console formatting that tolerates failing console calls.
    /// </summary>
    public static class Helper
    {
        // Configure Regional Options
        public static void SetRegionalOptions()
        {
            // A new CultureInfo is built from the current culture's name because the object
            // returned by CurrentCulture may be read-only. Only the number and currency separators
            // change, and only the calling thread is affected.
            string code = Thread.CurrentThread.CurrentCulture.Name;
            CultureInfo culture = new CultureInfo(code);
            // In a culture that groups by three digits, 1234567.89 formatted as N2 becomes "1 234
            // 567.89" whatever separators the culture had before.
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.CurrencyGroupSeparator = " ";
            culture.NumberFormat.CurrencyDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = culture;
        }

        // Send message to mailbox for error monitoring purposes
        public static void NotifyAdministrators(string subject, string body, Assembly assembly)
        {
            // A new client is built on every call from the SMTP settings, with explicit
            // credentials instead of the process identity, and it is disposed after the
            // synchronous Send.
            SmtpClient smtpClient = new SmtpClient(Settings.SMTP.Host, Settings.SMTP.Port);
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new NetworkCredential(Settings.SMTP.User, Settings.SMTP.Pass);
            smtpClient.EnableSsl = Settings.SMTP.EnableSsl;

            string Title = "Monitor de Serviços do Calvoza";
            string MainColor = "#F7786B";

            // Placeholders in double braces are filled by the Replace chain below. Replace
            // substitutes every occurrence, so {{color}} is set in both the bgcolor attribute and
            // the inline style.
            string Template = @"<style>@import url(http://fonts.googleapis.com/css?family=Roboto:400,400italic,700,700italic,300,300italic);</style><table border='0' cellspacing='0' cellpadding='0' style='width:100%;'>   <tbody>       <tr>           <td style='text-align:center;'>               <table border='0' cellspacing='0' cellpadding='0' style=""font-family:'roboto',sans-serif;min-width:350px;max-width:600px;font-size:13px;text-align:left;margin:auto;"">                   <tbody>                       <tr>                           <td style='padding:10px;'>                               <img style='min-height:20px;max-height:20px;' src='http://resources.example/logos/calvoza-dark.png' alt='...' />                               <img style='min-height:20px;max-height:20px;float:right;' src='http://resources.example/logos/SELROZO.png' alt='...' />                           </td>                       </tr>                       <tr>                           <td bgcolor='{{color}}' style='background:{{color}};color:#fff;padding:30px 20px 10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>                               <h2>{{title}}</h2>                           </td>                       </tr>                       <tr>                           <td style='background:#fafafa;border:solid 1px #f0f0f0;border-bottom:solid 1px #c0c0c0;padding:10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>                               <table border='0' cellspacing='0' cellpadding='0' style='width:100%'>                                   <tr><td>                                       <h4>{{subtitle}}</h4>                                   </td></tr>                                   <tr><td>                                       {{body}} <br /><br />                                   </td></tr>                                   <tr><td>                                       <table>                                           <tr><td>Serviço </td><td>{{service}}</td></tr>                                           <tr><td>Local   </td><td>{{currentdirectory}}</td></tr>                                           <tr><td>Máquina </td><td>{{machinename}}</td></tr>                                       </table>                                   </td></tr>                               </table>                           </td>                       </tr>                       <tr>                           <td style='color:#CCC;padding:10px 40px;text-align:center;font-size:10px;'>                               Notificação interna e confidencial da SELROZO Sistemas. De acordo com a política de privacidade não serve para utilização fora dos enteresses da companhia.                               <br /><br />                               SELROZO Sistemas &copy; {{year}}.                           </td>                       </tr>                   </tbody>               </table>           </td>       </tr>   </tbody></table>";
            // The subject doubles as the heading, and body is inserted without HTML encoding, so
            // callers can pass markup. The service name is the file name of the assembly that
            // contains Helper, as returned by GetExecutingAssembly.
            MailMessage message = new MailMessage()
            {
                Subject = subject,
                IsBodyHtml = true,
                Body = Template
                    .Replace("{{title}}", Title)
                    .Replace("{{subtitle}}", subject)
                    .Replace("{{body}}", body)
                    .Replace("{{service}}", Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase))
                    .Replace("{{currentdirectory}}", Environment.CurrentDirectory)
                    .Replace("{{machinename}}", Environment.MachineName)
                    .Replace("{{year}}", DateTime.Today.Year.ToString())
                    .Replace("{{color}}", MainColor),
                From = new MailAddress(Settings.SMTP.User, "Calvoza")
            };

            // The only recipient is the support address from settings. The sender address is the
            // SMTP user name with a fixed display name.
            message.To.Add(Settings.Support.Email);

            smtpClient.Send(message);
            smtpClient.Dispose();
        }

        // Send message to mailbox for error monitoring purposes
        public static void NotifyAdministrators(string subject, string body, System.Collections.Generic.List<System.Net.Mail.Attachment> attachments = null)
        {
            // Builds the same message as the other overload and differs only in the optional
            // attachments; a null list sends the mail without any.
            SmtpClient smtpClient = new SmtpClient(Settings.SMTP.Host, Settings.SMTP.Port);
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new NetworkCredential(Settings.SMTP.User, Settings.SMTP.Pass);
            smtpClient.EnableSsl = Settings.SMTP.EnableSsl;

            string Title = "Monitor de Serviços do Calvoza";
            string MainColor = "#F7786B";

            string Template = @"<style>@import url(http://fonts.googleapis.com/css?family=Roboto:400,400italic,700,700italic,300,300italic);</style><table border='0' cellspacing='0' cellpadding='0' style='width:100%;'>   <tbody>       <tr>           <td style='text-align:center;'>               <table border='0' cellspacing='0' cellpadding='0' style=""font-family:'roboto',sans-serif;min-width:350px;max-width:600px;font-size:13px;text-align:left;margin:auto;"">                   <tbody>                       <tr>                           <td style='padding:10px;'>                               <img style='min-height:20px;max-height:20px;' src='http://resources.example/logos/calvoza-dark.png' alt='...' />                               <img style='min-height:20px;max-height:20px;float:right;' src='http://resources.example/logos/SELROZO.png' alt='...' />                           </td>                       </tr>                       <tr>                           <td bgcolor='{{color}}' style='background:{{color}};color:#fff;padding:30px 20px 10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>                               <h2>{{title}}</h2>                           </td>                       </tr>                       <tr>                           <td style='background:#fafafa;border:solid 1px #f0f0f0;border-bottom:solid 1px #c0c0c0;padding:10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>                               <table border='0' cellspacing='0' cellpadding='0' style='width:100%'>                                   <tr><td>                                       <h4>{{subtitle}}</h4>                                   </td></tr>                                   <tr><td>                                       {{body}} <br /><br />                                   </td></tr>                                   <tr><td>                                       <table>                                           <tr><td>Serviço </td><td>{{service}}</td></tr>                                           <tr><td>Local   </td><td>{{currentdirectory}}</td></tr>                                           <tr><td>Máquina </td><td>{{machinename}}</td></tr>                                       </table>                                   </td></tr>                               </table>                           </td>                       </tr>                       <tr>                           <td style='color:#CCC;padding:10px 40px;text-align:center;font-size:10px;'>                               Notificação interna e confidencial da SELROZO Sistemas. De acordo com a política de privacidade não serve para utilização fora dos enteresses da companhia.                               <br /><br />                               SELROZO Sistemas &copy; {{year}}.                           </td>                       </tr>                   </tbody>               </table>           </td>       </tr>   </tbody></table>";
            MailMessage message = new MailMessage()
            {
                Subject = subject,
                IsBodyHtml = true,
                Body = Template
                    .Replace("{{title}}", Title)
                    .Replace("{{subtitle}}", subject)
                    .Replace("{{body}}", body)
                    .Replace("{{service}}", Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase))
                    .Replace("{{currentdirectory}}", Environment.CurrentDirectory)
                    .Replace("{{machinename}}", Environment.MachineName)
                    .Replace("{{year}}", DateTime.Today.Year.ToString())
                    .Replace("{{color}}", MainColor),
                From = new MailAddress(Settings.SMTP.User, "Calvoza")
            };
            message.To.Add(Settings.Support.Email);
            if (attachments != null)
            {
                // Attachments are added by reference, so their underlying streams must stay
                // readable until Send completes.
                foreach (var attachment in attachments)
                    message.Attachments.Add(attachment);
            }
            smtpClient.Send(message);
            smtpClient.Dispose();
        }

        /// <summary>
        /// Encrypts a named section of the configuration opened for the given assembly's name,
        /// using the DataProtectionConfigurationProvider. Nothing happens when the section is
        /// absent or already protected, so repeated calls write the file only once.
        /// </summary>
        public static void EncryptSection(string sectionname, Assembly assembly)
        {
            string provider = "DataProtectionConfigurationProvider";
            Configuration config = ConfigurationManager.OpenExeConfiguration(assembly.GetName().Name);
            ConfigurationSection section = config.GetSection(sectionname);

            if (section != null && !section.SectionInformation.IsProtected)
            {
                section.SectionInformation.ProtectSection(provider);
                // Save writes the encrypted section back to the config file; without it the
                // protection would exist only in memory.
                config.Save();
            }
        }

        /// <summary>
        /// Returns the time elapsed since start and moves start to now, so successive calls with
        /// the same variable give lap times. Started at 10:00:00 and called at 10:00:05 and
        /// 10:00:12, it returns 5 s and then 7 s.
        /// </summary>
        public static TimeSpan GetTimeSpent(ref DateTime start)
        {
            TimeSpan timespent = DateTime.Now.Subtract(start);
            start = DateTime.Now;

            return timespent;
        }

        /// <summary>
        /// Builds an HttpContext for a request to a fixed URL with an empty query string, with a
        /// response that writes into a StringWriter. A writable in-process session is attached, so
        /// code that reads the context's session state has one to use.
        /// </summary>
        public static HttpContext FakeHttpContext()
        {
            string url = "http://doesntmatter";
            var uri = new Uri(url);
            var request = new HttpRequest(string.Empty, uri.ToString(), uri.Query.TrimStart(new char[] { '?' }));
            var writer = new StringWriter();
            var response = new HttpResponse(writer);
            var context = new HttpContext(request, response);

            // The arguments are the session id, empty item and static-object collections, a
            // 20-minute timeout, a new-session flag, AutoDetect cookie mode, InProc mode and not
            // read-only.
            var sessionContainer = new HttpSessionStateContainer(
                                        "id",
                                        new SessionStateItemCollection(),
                                        new HttpStaticObjectsCollection(), 20,
                                        true, HttpCookieMode.AutoDetect,
                                        SessionStateMode.InProc, false);

            SessionStateUtility.AddHttpSessionStateToContext(context, sessionContainer);
            return context;
        }

        /// <summary>
        /// Keeps only characters with codes 0 to 127 and drops accented letters instead of
        /// replacing them, so "Ação" becomes "Ao". A null input throws.
        /// </summary>
        public static string StripUnicodeCharactersFromString(string inputValue)
        {
            return new string(inputValue.Where(c => c <= sbyte.MaxValue).ToArray());
        }

        /// <summary>
        /// Console helpers for processes where console calls may throw: each failure either falls
        /// back to a default or is ignored.
        /// </summary>
        public static class Console
        {
            public static int GetConsoleWidth()
            {
                // Whenever WindowWidth throws, 80 is used, so every layout helper below assumes 80
                // columns in that case.
                int width = 80;
                try { width = System.Console.WindowWidth; }
                catch (Exception) { }

                return width;
            }

            public static void Write(string format, params object[] args)
            {
                // Exceptions are swallowed, including a FormatException from a mismatched format
                // string, so output can be lost without notice.
                try { System.Console.Write(format, args); }
                catch { }
            }

            public static void WriteLine(string format, params object[] args)
            {
                try { System.Console.WriteLine(format, args); }
                catch { }
            }

            public static void WriteLine()
            {
                try { System.Console.WriteLine(); }
                catch { }
            }

            /// <summary>
            /// Frames the trimmed title as "[ title ]" and fills the width with equal runs of
            /// dashes on both sides. With width 80 and "Jobs", the framed text is 8 characters,
            /// giving 36 dashes per side and 80 in all. A 9-character frame gets 35 dashes per side
            /// plus one extra dash for the odd column. A title wider than the console makes the
            /// dash count negative, and the string constructor throws.
            /// </summary>
            public static string GetTitle(string title)
            {
                title = title.Trim();
                title = "[ " + title + " ]";
                string dashed = new string('-', (GetConsoleWidth() - title.Length) / 2);
                title = dashed + title + dashed;

                if (title.Length < GetConsoleWidth()) title += "-";

                return title;
            }

            /// <summary>
            /// A dashed rule exactly as wide as the console, or 80 characters when the width cannot
            /// be read.
            /// </summary>
            public static string GetLine()
            {
                int width = GetConsoleWidth();
                string result = new string('-', width);

                return result;
            }

            /// <summary>
            /// Draws i*50/count full blocks, then light blocks up to 49 characters in total. For i
            /// 25 of count 100, that is 12 full and 37 light blocks. When i equals count, 50 full
            /// blocks are returned. A count of 0 or a negative i throws, and the exception is
            /// caught, returning an empty string.
            /// </summary>
            public static string GetProgress(int i, int count)
            {
                try
                {
                    string progresschars = new string('█', (i * 50 / count));
                    if (50 - progresschars.Length - 1 > 0) progresschars += new string('▒', 50 - progresschars.Length - 1);

                    return progresschars;
                }
                catch
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Indents by two spaces and pads the label with dots to 24 characters, then adds a
            /// space, so values printed after labels of up to 24 characters line up at column 27.
            /// Null counts as empty, and longer labels are not cut.
            /// </summary>
            public static string GetLabel(string label)
            {
                return "  " + (label ?? string.Empty).PadRight(24, '.') + " ";
            }

            /// <summary>
            /// Left-pads the label with half the free width and adds one trailing space while the
            /// result is still shorter than the console. A 10-character label on 80 columns gets 35
            /// spaces before it and one after, 46 characters in all. A label wider than the console
            /// throws from the string constructor.
            /// </summary>
            public static string GetCentered(string label)
            {
                int half = (GetConsoleWidth() - label.Length) / 2;
                label = new string(' ', half) + label;

                if (label.Length < GetConsoleWidth()) label += " ";

                return label;
            }
        }
    }
}
