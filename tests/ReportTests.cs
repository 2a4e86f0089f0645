using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DradaRel.Tests
{
    public class ReportTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        readonly string subject = Guid.NewGuid().ToString();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void CreatePayslipPDFRendersAndEmailsThePayslip()
        {
            Assert.Equal(0, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().CreatePayslipPDF("2026", "B7", "E1001", "Sales", file, "/Payroll/Payslip"
                , "localhost:8085", "", true, "localhost", EmailTests.From, "secret", "employee@localhost", subject, "Attached.")));
            Assert.Equal(1, EmailTests.Received(subject).Single()["attachmentCount"]);
            string pdf = File.ReadAllText(file);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("(Year: 2026) ' (Batch: B7) ' (Employee: E1001) ' (Department: Sales)", pdf);
        }

        [Fact]
        public void CreateT4PDFRendersTheT4Slip()
        {
            Assert.Equal(0, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().CreateT4PDF("Drada Ltd", "2025", "E1001", file, "/Payroll/T4"
                , "localhost:8085", "", false, "", "", "", "", "", "")));
            Assert.Contains("(PEmployer: Drada Ltd) ' (PTaxableYear: 2025) ' (PEmployee: E1001)", File.ReadAllText(file));
        }

        [Fact]
        public void UnreachableReportServerFailsAndSendsNothing()
        {
            // The file gets earlier content so the test can show that a failed render leaves it
            // untouched.
            File.WriteAllText(file, "%PDF earlier slip");
            // Nothing listens on port 1, so the call to the report server fails.
            Assert.Equal(1, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().CreatePayslipPDF("2026", "B7", "E1001", "Sales", file, "/Payroll/Payslip"
                , "localhost:1", "", true, "localhost", EmailTests.From, "secret", "employee@localhost", subject, "Attached.")));
            Assert.Equal("%PDF earlier slip", File.ReadAllText(file));
            Assert.Empty(EmailTests.Received(subject));
        }

        [Fact]
        public void FailedProtectionSendsNothing()
        {
            // A non-empty password makes CreateT4PDF protect the file. Secure.Licensed is false
            // here, so the protection fails with 1 and no mail goes out.
            Assert.Equal(1, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().CreateT4PDF("Drada Ltd", "2025", "E1001", file, "/Payroll/T4"
                , "localhost:8085", "s3cret", true, "localhost", EmailTests.From, "secret", "employee@localhost", subject, "Attached.")));
            Assert.Empty(EmailTests.Received(subject));
        }
    }
}
