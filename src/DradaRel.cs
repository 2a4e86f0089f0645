/*
 * Renders pay slips and T4 slips from SQL Server Reporting Services as PDF files, through a class
 * exposed to COM. CreatePayslipPDF and CreateT4PDF point the web-service proxies at the given
 * server and build the report's named parameters. They then chain RenderReport, WriteFile,
 * PasswordProtect and EmailPDF, and each later step runs only while ReturnValue is still 0. State
 * lives in fields: parameters and FullFilePath belong to each instance, while ReturnValue, the
 * service URLs and NetworkCred are statics shared by every instance. Errors are shown in a message
 * box and reported as integer codes instead of being thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace DradaRel
{
    public class DradaRel
    {
        public DradaRel()
        {
        }

        /// <summary>
        /// AutoDual gives COM clients a dual interface over the class's public methods, and the
        /// fixed Guid keeps its COM class identity the same from build to build.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [Guid("253EB6C8-0839-4C07-A19D-B8ACAB06090E")]
        public class EpaystubSSRS
        {
            /// <summary>
            /// Named report parameters for the current render; each Create method rebuilds this
            /// array and its finally block sets it back to null.
            /// </summary>
            SSRSExecution.ParameterValue[] parameters;
            string FullFilePath = string.Empty;
            /// <summary>
            /// Rendering extension name passed to Render; it goes to RenderReport together with
            /// mimeType on each call.
            /// </summary>
            string format = "PDF";
            string mimeType = "application/pdf";
            /// <summary>
            /// Static, so a single credential object is shared by every instance and every mail
            /// call; EmailPDF and AuthenticateEmail overwrite only the parts they are given as
            /// non-empty strings.
            /// </summary>
            private static NetworkCredential NetworkCred = new NetworkCredential();
            /// <summary>
            /// Result code of the last step that ran; static, so it is shared by every instance.
            /// </summary>
            private static int ReturnValue = 0;
            private static string ExecutionUrl = string.Empty;
            private static string ServiceUrl = string.Empty;
            private static string ServerUrl = string.Empty;
            /// <summary>
            /// Passed as the third argument to addPasswordU in PasswordProtect.
            /// </summary>
            private static string PdfSecLicKey = "YOUR_PDFSECURITY_LICENSE_KEY";

            /// <summary>
            /// Execution-service proxy used by RenderReport; each Create method sets its Url before
            /// rendering.
            /// </summary>
            SSRSExecution.ReportExecutionService RES = new SSRSExecution.ReportExecutionService();
            SSRSService.ReportingService2010 RS2010 = new SSRSService.ReportingService2010();


            public EpaystubSSRS() 
            { 

            }
            /// <summary>
            /// Renders the pay slip, writes it to fileName, optionally protects it and emails it.
            /// Returns 0 on success, 1 for a render, write or protection failure, and 2 for a mail
            /// failure. A step runs only while the steps before it succeeded, so the code returned
            /// is that of the first step that failed.
            /// </summary>
            public int CreatePayslipPDF(string year, string batch, string employee,string Department, string fileName, string reportPath
                                      , string ReportServerName, string password, bool EmailFlag, string smtpServer, string FromEmailID,string FromEmailPassword  
                                      , string ToMailID, string Subject, string body)
            {
                byte[] FileContent = null;
                ExecutionUrl = "http://" + ReportServerName + "/reportserver/reportexecution2005.asmx";
                ServiceUrl = "http://" + ReportServerName + "/reportserver/reportservice2010.asmx";
                FullFilePath = fileName;

                try
                {
                    RES.Url = ExecutionUrl;
                    RS2010.Url = ServiceUrl;

                    // The four parameters are matched by name against those the report at
                    // reportPath defines, when RenderReport calls SetExecutionParameters.
                    parameters = new SSRSExecution.ParameterValue[4];
                    parameters[0] = new SSRSExecution.ParameterValue();
                    parameters[0].Name = "Year";
                    parameters[0].Value = year;

                    parameters[1] = new SSRSExecution.ParameterValue();
                    parameters[1].Name = "Batch";
                    parameters[1].Value = batch;

                    parameters[2] = new SSRSExecution.ParameterValue();
                    parameters[2].Name = "Employee";
                    parameters[2].Value = employee;

                    parameters[3] = new SSRSExecution.ParameterValue();
                    parameters[3].Name = "Department";
                    parameters[3].Value = Department;

                    // RenderReport rethrows its exceptions, so a render failure skips WriteFile
                    // and falls into the catch below, which returns 1.
                    FileContent = RenderReport(RES, format, mimeType, reportPath, parameters);
                    ReturnValue = WriteFile(FileContent, FullFilePath);

                    // An empty password skips protection and leaves ReturnValue at 0. For example,
                    // WriteFile returning 0 with an empty password and EmailFlag true goes
                    // straight to EmailPDF.
                    if (ReturnValue == 0 && password != string.Empty)
                    {
                        ReturnValue = PasswordProtect(FullFilePath, password);
                    }

                    if (ReturnValue == 0 && EmailFlag)
                    {
                        ReturnValue = EmailPDF(smtpServer, FromEmailID, FromEmailPassword, FullFilePath, ToMailID, Subject, body);
                    }

                    return ReturnValue;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in CreatePayslipPDF. Exception Details:" + ex.Message);
                    return 1;
                }
                finally
                {
                    parameters = null;
                    FileContent = null;
                    GC.Collect();
                }
            }
            /// <summary>
            /// Follows the same step chain and return codes as CreatePayslipPDF, but sends three T4
            /// parameters and shows its own error text.
            /// </summary>
            public int CreateT4PDF(string employer, string year, string employee, string fileName, string reportPath
                                  , string ReportServerName, string password, bool EmailFlag, string smtpServer, string FromEmailID, string FromEmailPassword
                                  , string ToMailID, string Subject, string body)
            {
                ExecutionUrl = "http://" + ReportServerName + "/reportserver/reportexecution2005.asmx";
                ServiceUrl = "http://" + ReportServerName + "/reportserver/reportservice2010.asmx";
                FullFilePath = fileName;
                byte[] FileContent = null;

                try
                {
                    RES.Url = ExecutionUrl;
                    RS2010.Url = ServiceUrl;

                    // The names PEmployer, PTaxableYear and PEmployee are matched by name against
                    // the parameters of the T4 report.
                    parameters = new SSRSExecution.ParameterValue[3];
                    parameters[0] = new SSRSExecution.ParameterValue();
                    parameters[0].Name = "PEmployer";
                    parameters[0].Value = employer;

                    parameters[1] = new SSRSExecution.ParameterValue();
                    parameters[1].Name = "PTaxableYear";
                    parameters[1].Value = year;

                    parameters[2] = new SSRSExecution.ParameterValue();
                    parameters[2].Name = "PEmployee";
                    parameters[2].Value = employee;

                    FileContent = RenderReport(RES, format, mimeType, reportPath, parameters);
                    ReturnValue = WriteFile(FileContent, FullFilePath);

                    if (ReturnValue == 0 && password != string.Empty)
                    {
                        ReturnValue = PasswordProtect(FullFilePath, password);
                    }

                    if (ReturnValue == 0 && EmailFlag)
                    {
                        ReturnValue = EmailPDF(smtpServer, FromEmailID, FromEmailPassword, FullFilePath, ToMailID, Subject, body);
                    }

                    return ReturnValue;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in CreateT4PDF. Exception Details:" + ex.Message);
                    return 1;
                }
                finally
                {
                    parameters = null;
                    FileContent = null;
                    GC.Collect();
                }
            }
            /// <summary>
            /// Sends FileName as an attachment from FromEmailID to ToMailID on port 587 with SSL.
            /// Returns 0 once Send succeeds and 2 when anything inside the try fails.
            /// </summary>
            public int EmailPDF(string smtpServer, string FromEmailID, string FromEmailPassword, string FileName
                               , string ToMailID, string Subject, string body)
            {
                // The MailMessage and Attachment are built before the try, so a malformed address
                // or a missing file throws to the caller instead of returning 2. When the call
                // comes from a Create method, that method's catch returns 1.
                SmtpClient SMTPClient = new SmtpClient();
                MailMessage Mail = new MailMessage(FromEmailID, ToMailID);
                System.Net.Mail.Attachment file = new System.Net.Mail.Attachment(FileName);

                try
                {
                    // With an empty server name, Host keeps the SmtpClient default, which is taken
                    // from the application's mail settings if there are any.
                    if (smtpServer != string.Empty)
                    {
                        SMTPClient.Host = smtpServer;
                    }
                    
                    SMTPClient.EnableSsl = true;

                    if (FromEmailID != string.Empty)
                    {
                        NetworkCred.UserName = FromEmailID;
                    }
                    
                    if (FromEmailPassword != string.Empty)
                    {
                        NetworkCred.Password = FromEmailPassword;
                    }

                    // Credentials are attached only when both sender and password are given;
                    // otherwise SMTPClient.Credentials is left unset.
                    if (FromEmailID != string.Empty && FromEmailPassword != string.Empty)
                    {
                        SMTPClient.Credentials = NetworkCred;
                    }

                    SMTPClient.Port = 587;
                    Mail.Subject = Subject;
                    Mail.Body = body;
                    Mail.Attachments.Add(file);
                    SMTPClient.Send(Mail);
                    
                    return 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in EmailPDF. Exception Details:" + ex.Message);
                    return 2;
                }
                finally
                {
                    // Runs whether or not Send succeeded, so the attachment's hold on the PDF file
                    // is released before the next WriteFile rewrites it.
                    Mail.Dispose();
                    SMTPClient.Dispose();
                    file.Dispose();
                    GC.Collect();
                }
            }

            /// <summary>
            /// Loads the report, applies the parameters and returns the rendered bytes. Any failure
            /// is shown and rethrown, so the calling Create method's catch returns 1.
            /// </summary>
            byte[] RenderReport(SSRSExecution.ReportExecutionService RES, string format, string mimeType, string reportPath, SSRSExecution.ParameterValue[] parameters)
            {
                string historyID = null;
                string deviceInfo = string.Empty;
                string extension = string.Empty;
                string encoding = string.Empty;
                SSRSExecution.Warning[] warnings = null;
                string[] streamIDs = null;
                byte[] FileContent = null;

                try
                {
                    RES.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    // A null historyID renders the live report instead of a stored snapshot.
                    RES.LoadReport(reportPath, historyID);
                    // The en-us language sets the culture used to parse parameter values such as
                    // dates and numbers.
                    RES.SetExecutionParameters(parameters, "en-us");
                    // mimeType here is the parameter, so its out value replaces only the local
                    // copy and the field keeps application/pdf. The warnings and stream IDs
                    // returned are discarded.
                    FileContent = RES.Render(format, deviceInfo, out extension, out mimeType, out encoding, out warnings, out streamIDs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while redering ssrs report. Exception Details:" + ex.Message);
                    throw;
                }
                finally
                {
                    historyID = null;
                    deviceInfo = string.Empty;
                    extension = string.Empty;
                    encoding = string.Empty;
                    warnings = null;
                    streamIDs = null;
                    GC.Collect();
                }
                return FileContent;
            }

            /// <summary>
            /// Returns 0 after writing every byte of input, or 1 on any failure, including a null
            /// input.
            /// </summary>
            private int WriteFile(byte[] input, string FileName)
            {
                try
                {
                    // File.OpenWrite does not truncate, so deleting first keeps the trailing bytes
                    // of a longer old file out of the new PDF. Delete does nothing when the file
                    // is absent.
                    File.Delete(FileName);
                    using (FileStream fs = File.OpenWrite(FileName))
                    {
                        fs.Write(input, 0, input.Length);
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while writting pdf file. Exception Details:" + ex.Message);
                    return 1;
                }
                finally
                {
                    GC.Collect();
                }
            }

            /// <summary>
            /// Calls addPasswordU on the file in place with the given password, returning 0, or 1
            /// if the library throws.
            /// </summary>
            public int PasswordProtect(string FileName, string password)
            {
                PDFSecurity.PDFSecurity.Secure objPDFSec = new PDFSecurity.PDFSecurity.Secure();

                try
                {
                    objPDFSec.addPasswordU(FileName, password, PdfSecLicKey);
                    return 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while creating password for pdf file. Exception Details:" + ex.Message);
                    return 1;
                }
                finally
                {
                    objPDFSec = null;
                    GC.Collect();
                }
            }

            /// <summary>
            /// Checks mail settings by sending a fixed test message from FromEmailID to itself,
            /// with the same host, SSL, port and credential rules as EmailPDF. Returns 0 if the
            /// server accepts it and 1 otherwise; an invalid address throws to the caller because
            /// the MailMessage is built before the try.
            /// </summary>
            public int AuthenticateEmail(string smtpServer, string FromEmailID, string FromEmailPassword)
            {
                SmtpClient SMTPClient = new SmtpClient();
                MailMessage Mail = new MailMessage(FromEmailID, FromEmailID);

                try
                {
                    if (smtpServer != string.Empty)
                    {
                        SMTPClient.Host = smtpServer;
                    }

                    SMTPClient.EnableSsl = true;

                    if (FromEmailID != string.Empty)
                    {
                        NetworkCred.UserName = FromEmailID;
                    }

                    if (FromEmailPassword != string.Empty)
                    {
                        NetworkCred.Password = FromEmailPassword;
                    }

                    if (FromEmailID != string.Empty && FromEmailPassword != string.Empty)
                    {
                        SMTPClient.Credentials = NetworkCred;
                    }

                    SMTPClient.Port = 587;
                    Mail.Subject = "Email Verification";
                    Mail.Body = "Verifying Email...";
                    SMTPClient.Send(Mail);

                    return 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in AuthenticateEmail. Exception Details:" + ex.Message);
                    return 1;
                }
                finally
                {
                    Mail.Dispose();
                    SMTPClient.Dispose();
                    GC.Collect();
                }
            }
        }
    }
}
