// Stand-in for the third-party PDFSecurity component, which can't be had here. It keeps the
// component's licence check: it is unlicensed, so addPasswordU refuses unless a test's own
// code sets Secure.Licensed. The protection itself is real, done with PDFsharp.
using System;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PDFSecurity.PDFSecurity
{
    public class Secure
    {
        /// <summary>
        /// No key licenses this stand-in. Only a test sets this flag.
        /// </summary>
        public static bool Licensed = false;

        /// <summary>
        /// Sets password as the open (user) password of the PDF at fileName, in place.
        /// </summary>
        public void addPasswordU(string fileName, string password, string licenceKey)
        {
            if (!Licensed)
            {
                throw new InvalidOperationException("PDFSecurity is not licensed.");
            }

            using (PdfDocument document = PdfReader.Open(fileName, PdfDocumentOpenMode.Modify))
            {
                document.SecuritySettings.UserPassword = password;
                document.Save(fileName);
            }
        }
    }
}
