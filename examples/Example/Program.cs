using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Renders a payslip and a T4 slip through the library, as a payroll program would, and emails
    /// them when an SMTP server is given.
    /// Usage: Example.exe reportServer payslipReport t4Report outputFolder [smtpServer fromEmail fromPassword toEmail]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            bool email = args.Length > 4;
            Array.Resize(ref args, 8);
            DradaRel.DradaRel.EpaystubSSRS slips = new DradaRel.DradaRel.EpaystubSSRS();

            Console.WriteLine("CreatePayslipPDF returned " + slips.CreatePayslipPDF("2026", "12", "E1001", "Sales", Path.Combine(args[3], "Payslip.pdf"), args[1]
                , args[0], string.Empty, email, args[4], args[5], args[6], args[7], "Your payslip", "Your payslip is attached."));
            Console.WriteLine("CreateT4PDF returned " + slips.CreateT4PDF("Drada Ltd", "2026", "E1001", Path.Combine(args[3], "T4.pdf"), args[2]
                , args[0], string.Empty, email, args[4], args[5], args[6], args[7], "Your T4 slip", "Your T4 slip is attached."));
        }
    }
}
