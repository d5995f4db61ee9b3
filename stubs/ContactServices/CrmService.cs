/*
 * Stand-in: the ARANES AkquiseManager CRM's XML customer pages as EAranesReplicator reads them:
 * GET <path>?perpage=N&page=P behind HTTP Basic authentication answers
 * <AM customer="<customers>" maxpages="<pages>"> with the customers of page P (perpage=0, the
 * plug-in's login check, gives no customers and no pages). Data: stubs/data/crm.xml.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ContactServices
{
    public class CrmService : StubService
    {
        public static int DefaultPort = 8182;

        /// <summary>The one path the customer pages are served on.</summary>
        public const string PagePath = "/am/customers";

        private readonly XmlDocument _data = new XmlDocument();

        public CrmService(string dataFolder)
        {
            _data.Load(Path.Combine(dataFolder, "crm.xml"));
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest request = ctx.Request;
            if (!Authorized(request.Headers["Authorization"]))
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"AkquiseManager\"");
                Reply(ctx, 401, "text/plain", "login required");
                return;
            }
            if (request.Url.AbsolutePath != PagePath)
            {
                Reply(ctx, 404, "text/plain", "not found");
                return;
            }
            int perPage, page;
            if (!int.TryParse(request.QueryString["perpage"], out perPage) || perPage < 0
                || !int.TryParse(request.QueryString["page"], out page) || page < 1)
            {
                Reply(ctx, 400, "text/plain", "perpage >= 0 and page >= 1 expected");
                return;
            }
            XmlNodeList customers = _data.DocumentElement.SelectNodes("customer");
            int maxPages = perPage == 0 ? 0 : (customers.Count + perPage - 1) / perPage;

            XmlDocument answer = new XmlDocument();
            XmlElement root = answer.CreateElement("AM");
            root.SetAttribute("customer", customers.Count.ToString());
            root.SetAttribute("maxpages", maxPages.ToString());
            answer.AppendChild(root);
            for (int i = (page - 1) * perPage; perPage > 0 && i < customers.Count && i < page * perPage; i++)
                root.AppendChild(answer.ImportNode(customers[i], true));
            Reply(ctx, 200, "text/xml; charset=utf-8", answer.OuterXml);
        }

        private bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string login;
            try { login = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return false; }
            XmlElement crm = _data.DocumentElement;
            return login == crm.GetAttribute("user") + ":" + crm.GetAttribute("pass");
        }
    }
}
