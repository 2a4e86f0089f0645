using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace DradaRel.Tests
{
    public class PasswordProtectTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");

        public PasswordProtectTests()
        {
            PdfDocument document = new PdfDocument();
            document.AddPage();
            document.Save(file);
        }

        public void Dispose()
        {
            PDFSecurity.PDFSecurity.Secure.Licensed = false;
            File.Delete(file);
        }

        [Fact]
        public void LicensedProtectionSetsTheOpenPassword()
        {
            PDFSecurity.PDFSecurity.Secure.Licensed = true;

            Assert.Equal(0, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().PasswordProtect(file, "s3cret")));
            // The file now has an open password, so reading it without one throws.
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(file, PdfDocumentOpenMode.Import));
            Assert.Equal(1, PdfReader.Open(file, "s3cret", PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void UnlicensedProtectionFailsAndLeavesTheFile()
        {
            byte[] before = File.ReadAllBytes(file);

            Assert.Equal(1, Dialogs.Dismissed(() => new DradaRel.EpaystubSSRS().PasswordProtect(file, "s3cret")));
            Assert.Equal(before, File.ReadAllBytes(file));
        }
    }
}
