// Stand-in for the Tortabex server: the GET update feed and the plain web pages the client shows.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace TortabexServer
{
    /// <summary>
    /// GET routes; no token needed. The pages talk to the client's WebView2 host with
    /// window.chrome.webview.postMessage(JSON string): hiddenNativeLoading when shown,
    /// loadImgs {id, timestamp} on the detail page (the client answers loadImgsCallback(json
    /// string)), openNewWindow {url} for a detail link and colseCurrentWindow to close.
    /// </summary>
    public partial class StubServer
    {
        private const string kScript =
            "<script>function post(m){if(window.chrome&&window.chrome.webview){window.chrome.webview.postMessage(JSON.stringify(m));return true;}return false;}" +
            "function openDetail(u){return !post({funcName:'openNewWindow',parameter:{url:u}});}" +
            "post({funcName:'hiddenNativeLoading',parameter:{}});</script>";

        private void HandleGet(HttpListenerContext context, string path)
        {
            string html;
            lock (mLock)
            {
                if (path == "/update/appcast.xml")
                {
                    var item = new XElement("item",
                        new XElement("version", UpdateVersion ?? "0.0.0.0"),
                        new XElement("url", UpdateUrl ?? ""),
                        new XElement("changelog", UpdateChangelog ?? ""),
                        new XElement("mandatory", UpdateMandatory ? "true" : "false"));
                    Write(context, 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + item);
                    return;
                }
                else if (path == "/web/history")
                {
                    html = HistoryPage();
                }
                else if (path == "/web/nsips")
                {
                    html = NsipsPage();
                }
                else if (path.StartsWith("/web/detail/") && mPrescriptions.TryGetValue(path.Substring("/web/detail/".Length), out StoredPrescription prescription))
                {
                    html = DetailPage(prescription);
                }
                else
                {
                    Write(context, 404, "text/plain; charset=utf-8", "Not Found");
                    return;
                }
            }
            Write(context, 200, "text/html; charset=utf-8", html);
        }

        private static string E(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        private static string Page(string title, string body)
        {
            return "<!DOCTYPE html><html lang=\"ja\"><head><meta charset=\"utf-8\"><title>" + E(title) + "</title>" + kScript +
                "</head><body><h1>" + E(title) + "</h1>" + body + "</body></html>";
        }

        /// <summary>
        /// Every stored prescription, newest first, each linking to its detail page.
        /// </summary>
        private string HistoryPage()
        {
            var body = new StringBuilder("<table border=\"1\"><tr><th>ID</th><th>受付日時</th><th>患者</th><th>医療機関</th><th>ファイル</th><th>状態</th></tr>");
            foreach (StoredPrescription p in mPrescriptions.Values.OrderByDescending(p => p.CreatedAtMs))
            {
                string link = "/web/detail/" + p.Id;
                body.AppendFormat("<tr><td><a href=\"{0}\" onclick=\"return openDetail('{0}')\">{1}</a></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>",
                    link, E(p.Id), ListTimeFormat(p), E(p.PatientName), E(p.HospitalName), E(p.OriginFileName), p.Read ? "閲覧済" : "未読");
            }
            return Page("処方箋履歴", body.Append("</table>").ToString());
        }

        private static string ListTimeFormat(StoredPrescription p)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(p.CreatedAtMs).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// Every NSIPS text received, newest first; each has the anchor "n&lt;id&gt;" the error
        /// detailsLink points at.
        /// </summary>
        private string NsipsPage()
        {
            var body = new StringBuilder();
            foreach (StoredNsips n in mNsips.AsEnumerable().Reverse())
            {
                body.AppendFormat("<section id=\"n{0}\"><h2>{0} {1} {2} {3}</h2><pre>{4}</pre></section>",
                    E(n.Id), E(n.PatientId), E(n.PatientName), n.HasError ? "エラー" : "正常", E(n.Content));
            }
            return Page("NSIPS送信履歴", body.ToString());
        }

        /// <summary>
        /// The prescription's text; its images come from the client's own archive through
        /// loadImgs with the prescription id and prescriptionCreatedAt.
        /// </summary>
        private string DetailPage(StoredPrescription p)
        {
            string body = string.Format("<p>患者：{0}　医療機関：{1}　受付：{2}</p><pre>{3}</pre><div id=\"imgs\"></div>" +
                "<button onclick=\"post({{funcName:'colseCurrentWindow',parameter:{{}}}})\">閉じる</button>" +
                "<script>function loadImgsCallback(s){{var d=typeof s==='string'?JSON.parse(s):s;var box=document.getElementById('imgs');" +
                "(d.images||[]).forEach(function(src){{var i=document.createElement('img');i.src=src;i.style.maxWidth='100%';box.appendChild(i);}});}}" +
                "post({{funcName:'loadImgs',parameter:{{id:'{4}',timestamp:'{5}'}}}});</script>",
                E(p.PatientName), E(p.HospitalName), ListTimeFormat(p), E(p.QrContent), E(p.Id), p.CreatedAtMs);
            return Page("処方箋詳細 " + p.Id, body);
        }
    }
}
