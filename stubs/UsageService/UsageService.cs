// Stand-in for the cloud usage service that the assistant reports to (the SOAP service behind the
// com.kingdee.k3service web reference in src). It can't be had here, so this small loopback service
// answers its two operations, SaveAdvServiceUseInfo and CollectionInformation, keeps every call it
// received (Received) and answers true once the call is stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UsageService
{
    /// <summary>
    /// One received call: the operation and its parameters by name.
    /// </summary>
    public class UsageCall
    {
        public string Operation { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class UsageService : IDisposable
    {
        private static readonly XNamespace s_soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly string[] s_operations = { "SaveAdvServiceUseInfo", "CollectionInformation" };
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<UsageCall> m_received = new List<UsageCall>();

        /// <summary>
        /// Listens on the host and port of the service address (e.g. http://127.0.0.1:18731/UsageService.asmx).
        /// </summary>
        public UsageService(string sUrl)
        {
            m_listener.Prefixes.Add(new Uri(sUrl).GetLeftPart(UriPartial.Authority) + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public List<UsageCall> Received
        {
            get { lock (m_received) return m_received.ToList(); }
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext tContext;
                try
                {
                    tContext = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(tContext);
            }
        }

        private void Answer(HttpListenerContext tContext)
        {
            string sOperation = null;
            int lStatus = 200;
            string sBody;
            try
            {
                XDocument tRequest;
                using (var tReader = new StreamReader(tContext.Request.InputStream, Encoding.UTF8))
                    tRequest = XDocument.Load(tReader);
                XElement tCall = tRequest.Root.Element(s_soap + "Body").Elements().First();
                sOperation = tCall.Name.LocalName;
                if (!s_operations.Contains(sOperation))
                    throw new InvalidOperationException("Unknown operation " + sOperation);
                lock (m_received)
                    m_received.Add(new UsageCall
                    {
                        Operation = sOperation,
                        Parameters = tCall.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value)
                    });
                XNamespace tNs = tCall.Name.Namespace;
                sBody = new XElement(tNs + (sOperation + "Response"), new XElement(tNs + (sOperation + "Result"), "true")).ToString();
            }
            catch (Exception ex)
            {
                lStatus = 500;
                sBody = new XElement(s_soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message)).ToString();
            }
            string sEnvelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + s_soap.NamespaceName + "\"><soap:Body>"
                + sBody + "</soap:Body></soap:Envelope>";
            byte[] tBytes = Encoding.UTF8.GetBytes(sEnvelope);
            tContext.Response.StatusCode = lStatus;
            tContext.Response.ContentType = "text/xml; charset=utf-8";
            tContext.Response.ContentLength64 = tBytes.Length;
            tContext.Response.OutputStream.Write(tBytes, 0, tBytes.Length);
            tContext.Response.Close();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        /// <summary>
        /// Runs the stand-in on its own: UsageService.exe http://127.0.0.1:18731/UsageService.asmx
        /// </summary>
        private static void Main(string[] args)
        {
            using (new UsageService(args[0]))
            {
                Console.WriteLine("Listening on " + args[0] + "; Enter stops.");
                Console.ReadLine();
            }
        }
    }
}
