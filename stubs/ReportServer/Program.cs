// Stand-in for the SSRS ReportExecution2005 web service, which can't be had here. It answers the
// SOAP calls LoadReport, SetExecutionParameters and Render for reports deployed as .rdl files in
// a folder, and renders a one-page PDF that lists the report path and its parameter values.
// Usage: ReportServer.exe <port> <reports folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ReportServer
{
    class Program
    {
        const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        /// <summary>
        /// One loaded report: its path, the parameter names it declares and the lines to render.
        /// </summary>
        class Execution
        {
            public List<string> Declared = new List<string>();
            public List<string> Lines = new List<string>();
        }

        static readonly Dictionary<string, Execution> Executions = new Dictionary<string, Execution>();

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + args[0] + "/reportserver/reportexecution2005.asmx/");
            listener.Start();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string header = string.Empty;
                string body;

                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    body = Answer(request, args[1], ref header);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
                }

                byte[] bytes = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                    + header + "<soap:Body>" + body + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Carries out the call in the SOAP body and returns the response element.
        /// </summary>
        static string Answer(XmlDocument request, string reportsFolder, ref string header)
        {
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string response = "<" + call.LocalName + "Response xmlns=\"" + Ns + "\">";

            if (call.LocalName == "LoadReport")
            {
                string reportPath = call["Report", Ns].InnerText;
                string file = Path.Combine(reportsFolder, reportPath.TrimStart('/') + ".rdl");
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException("The item '" + reportPath + "' cannot be found.");
                }

                Execution execution = new Execution();
                execution.Lines.Add("Report: " + reportPath);
                XmlDocument report = new XmlDocument();
                report.Load(file);
                foreach (XmlElement parameter in report.GetElementsByTagName("ReportParameter"))
                {
                    execution.Declared.Add(parameter.GetAttribute("Name"));
                }

                string id = Guid.NewGuid().ToString("N");
                // Executions stay in the dictionary for the life of the process, unlike SSRS,
                // where an execution expires after a session timeout.
                Executions[id] = execution;
                header = "<soap:Header><ExecutionHeader xmlns=\"" + Ns + "\"><ExecutionID>" + id + "</ExecutionID></ExecutionHeader></soap:Header>";
                // LoadReportResponse comes back empty here, while SSRS returns the execution's
                // ExecutionInfo in it.
                return response + "</LoadReportResponse>";
            }

            XmlNodeList executionId = request.GetElementsByTagName("ExecutionID", Ns);
            Execution current;
            if (executionId.Count == 0 || !Executions.TryGetValue(executionId[0].InnerText, out current))
            {
                throw new InvalidOperationException("The report execution has expired or cannot be found.");
            }

            if (call.LocalName == "SetExecutionParameters")
            {
                current.Lines.RemoveRange(1, current.Lines.Count - 1);
                foreach (XmlElement parameter in call.GetElementsByTagName("ParameterValue", Ns))
                {
                    string name = parameter["Name", Ns].InnerText;
                    if (!current.Declared.Contains(name))
                    {
                        throw new ArgumentException("The report parameter '" + name + "' is not defined in the report.");
                    }
                    current.Lines.Add(name + ": " + (parameter["Value", Ns] == null ? string.Empty : parameter["Value", Ns].InnerText));
                }
                return response + "</SetExecutionParametersResponse>";
            }

            // Only the PDF format renders here, while SSRS also renders others such as Excel and
            // Word.
            if (call.LocalName == "Render" && call["Format", Ns].InnerText == "PDF")
            {
                // The PDF shows only the report path and the parameter lines, not the .rdl's
                // layout. SSRS also returns Encoding, Warnings and StreamIds, which are left out
                // here.
                return response + "<Result>" + Convert.ToBase64String(Pdf(current.Lines))
                    + "</Result><Extension>pdf</Extension><MimeType>application/pdf</MimeType></RenderResponse>";
            }

            throw new NotSupportedException(call.LocalName + " with these values is not supported.");
        }

        /// <summary>
        /// A one-page PDF that shows each line in Helvetica.
        /// </summary>
        static byte[] Pdf(List<string> lines)
        {
            StringBuilder content = new StringBuilder("BT /F1 12 Tf 72 760 Td 18 TL");
            foreach (string line in lines)
            {
                content.Append(" (" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
            }
            content.Append(" ET");

            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            pdf.Append(xref + "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
            return Encoding.GetEncoding(28591).GetBytes(pdf.ToString());
        }
    }
}
