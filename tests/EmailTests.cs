/*
 * Checks the library's mail methods against a local smtp4dev server, whose HTTP API on port 5080
 * shows what it received. xUnit builds a new instance for each test, so each test gets its own
 * empty temp file to attach and its own GUID subject, and Received(subject) matches only that
 * test's mail. Dispose deletes the temp file. The tests expect the SMTP server to accept the
 * password "secret" for From and to refuse "wrong".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Xunit;

namespace DradaRel.Tests
{
    public class EmailTests : IDisposable
    {
        public const string From = "payroll@localhost";
        /// <summary>
        /// GetTempFileName creates the file empty, so EmailPDF attaches a zero-byte file.
        /// </summary>
        readonly string file = Path.GetTempFileName();
        readonly string subject = Guid.NewGuid().ToString();

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// The messages smtp4dev holds with this subject.
        /// </summary>
        public static List<Dictionary<string, object>> Received(string subject)
        {
            // Only one page of at most 1000 messages is read, so a match beyond that page would
            // not be seen.
            string json = new WebClient().DownloadString("http://127.0.0.1:5080/api/messages?pageSize=1000");
            // JavaScriptSerializer gives each JSON object as a Dictionary<string, object> and each
            // array as object[]; "results" holds the page of messages.
            object[] messages = (object[])((Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json))["results"];
            return messages.Cast<Dictionary<string, object>>().Where(message => (string)message["subject"] == subject).ToList();
        }

        [Fact]
        public void EmailPDFSendsTheFile()
        {
            Assert.Equal(0, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().EmailPDF("localhost", From, "secret", file, "employee@localhost", subject, "Attached.")));
            Dictionary<string, object> message = Received(subject).Single();
            // The "to" list comes back as object[], so it is compared with an object[].
            Assert.Equal(new object[] { "employee@localhost" }, message["to"]);
            Assert.Equal(1, message["attachmentCount"]);
        }

        [Fact]
        public void AuthenticateEmailSendsToItself()
        {
            Assert.Equal(0, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().AuthenticateEmail("localhost", From, "secret")));
            // AuthenticateEmail sends with the fixed subject "Email Verification", not this test's
            // subject, so Single needs the server to hold no earlier verification mail.
            Dictionary<string, object> message = Received("Email Verification").Single();
            Assert.Equal(From, message["from"]);
            Assert.Equal(new object[] { From }, message["to"]);
        }

        [Fact]
        public void WrongPasswordFails()
        {
            Assert.Equal(2, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().EmailPDF("localhost", From, "wrong", file, "employee@localhost", subject, "Attached.")));
            Assert.Equal(1, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().AuthenticateEmail("localhost", From, "wrong")));
            Assert.Empty(Received(subject));
        }
    }
}
