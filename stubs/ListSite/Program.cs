// A stand-in for the list site that MyAnimelistRecommender reads, for machines that cannot reach
// it. It builds each user's list page and each title's recommendations page on every request from
// ListSite.txt beside it, in the layout that Datamodel parses. It is reached as a proxy: it listens
// on 127.0.0.1 at the port given on the command line and takes request lines that hold the whole
// URL (GET http://myanimelist.net/animelist/sampleuser&status=7&order=0 HTTP/1.1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ListSite
{
    public class Program
    {
        private static readonly string[] Statuses = { "Watching", "Completed", "On-Hold", "Dropped", "Plan to Watch" };

        /// <summary>
        /// Title id to its row: title|id|name|image address, empty when there is none.
        /// </summary>
        private Dictionary<string, string[]> titles = new Dictionary<string, string[]>();

        /// <summary>
        /// User name to the rows of that user's list: status|title id|score, "-" when unscored.
        /// </summary>
        private Dictionary<string, List<string[]>> lists = new Dictionary<string, List<string[]>>();

        /// <summary>
        /// Title id to its recommendations: recommended title id|further users, empty when none.
        /// </summary>
        private Dictionary<string, List<string[]>> recs = new Dictionary<string, List<string[]>>();

        public static void Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ListSite <port>");
                Environment.Exit(2);
                return;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("List site stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(x => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                // The headers carry nothing that the pages depend on.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                string page = null;
                Uri uri;
                if (request.Length == 3 && Uri.TryCreate(request[1], UriKind.Absolute, out uri))
                {
                    page = Load().Page(uri.AbsolutePath.Trim('/').Split('/'));
                }

                byte[] body = Encoding.UTF8.GetBytes(page ?? "<html><body>404 Not Found</body></html>\n");
                byte[] head = Encoding.ASCII.GetBytes((page != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                    + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length
                    + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// Reads the data file: a title row stands alone; a user or recs row starts a block that
        /// takes the rows after it.
        /// </summary>
        private static Program Load()
        {
            Program site = new Program();
            List<string[]> block = null;
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ListSite.txt")))
            {
                if (line.Trim() == "" || line.StartsWith("#"))
                    continue;
                string[] cells = line.Split('|');
                if (cells[0] == "title")
                    site.titles[cells[1]] = cells;
                else if (cells[0] == "user")
                    site.lists[cells[1]] = block = new List<string[]>();
                else if (cells[0] == "recs")
                    site.recs[cells[1]] = block = new List<string[]>();
                else
                    block.Add(cells);
            }
            return site;
        }

        /// <summary>
        /// /animelist/&lt;user&gt;&amp;status=7&amp;order=0 gives the list page and
        /// /anime/&lt;id&gt;/&lt;name&gt;/userrecs the recommendations page; anything else is null.
        /// </summary>
        private string Page(string[] path)
        {
            if (path.Length == 2 && path[0] == "animelist")
                return ListPage(Uri.UnescapeDataString(path[1].Split('&')[0]));
            if (path.Length == 4 && path[0] == "anime" && path[3] == "userrecs")
                return RecsPage(path[1]);
            return null;
        }

        private string Link(string[] title)
        {
            return "http://myanimelist.net/anime/" + title[1] + "/" + title[2].Replace(' ', '_');
        }

        /// <summary>
        /// A first table, then per status a header table, a column-header table, one table per
        /// title and a totals table; all five statuses come, even when empty.
        /// </summary>
        private string ListPage(string user)
        {
            List<string[]> list;
            if (!lists.TryGetValue(user, out list))
                return null;

            StringBuilder html = new StringBuilder();
            html.Append("<html>\n<head><title>" + WebUtility.HtmlEncode(user) + "'s Anime List</title></head>\n<body>\n<div id=\"list_surround\">\n");
            html.Append("<table><tr><td class=\"username\">" + WebUtility.HtmlEncode(user) + "'s Anime List</td></tr></table>\n");
            foreach (string status in Statuses)
            {
                List<string[]> rows = list.Where(r => r[0] == status).ToList();
                html.Append("<table><tr><td class=\"header_title\">" + status + "</td></tr></table>\n");
                html.Append("<table><tr><td>#</td><td>Anime Title</td><td>Score</td></tr></table>\n");
                for (int n = 0; n < rows.Count; n++)
                {
                    string[] title = titles[rows[n][1]];
                    html.Append("<table><tr><td>" + (n + 1) + "</td><td><a class=\"animetitle\" href=\"" + Link(title) + "\"><span>"
                        + WebUtility.HtmlEncode(title[2]) + "</span></a></td><td width=\"45\">" + rows[n][2] + "</td></tr></table>\n");
                }
                html.Append("<table><tr><td class=\"category_totals\">Total Entries: " + rows.Count + "</td></tr></table>\n");
            }
            html.Append("</div>\n</body>\n</html>\n");
            return html.ToString();
        }

        /// <summary>
        /// One table per recommendation. Datamodel reads by child position, whitespace counted: the
        /// row's child 1 holds the image, and the cell holding the raArea div has the title's link
        /// as its child 3 and, only when further users recommend it, their count as its child 7.
        /// </summary>
        private string RecsPage(string id)
        {
            string[] title;
            if (!titles.TryGetValue(id, out title))
                return null;
            List<string[]> rows;
            if (!recs.TryGetValue(id, out rows))
                rows = new List<string[]>();

            StringBuilder html = new StringBuilder();
            html.Append("<html>\n<head><title>" + WebUtility.HtmlEncode(title[2]) + " - Recommendations</title></head>\n<body>\n<div id=\"content\">\n");
            for (int n = 0; n < rows.Count; n++)
            {
                string[] other = titles[rows[n][0]];
                string link = Link(other);
                string img = other[3] == "" ? "" : "<img src=\"" + other[3] + "\" />";
                html.Append("<table>\n<tr>\n<td width=\"70\"><div><a href=\"" + link + "\">" + img + "</a></div></td>\n<td>\n");
                html.Append("<div>If you liked " + WebUtility.HtmlEncode(title[2]) + ", you might like</div>\n");
                html.Append("<div><a href=\"" + link + "\">" + WebUtility.HtmlEncode(other[2]) + "</a></div>\n");
                html.Append("<div id=\"raArea" + n + "\">Recommended by a user.</div>\n");
                if (rows[n][1] != "")
                    html.Append("<div><a href=\"" + link + "/userrecs\"><strong>" + rows[n][1] + "</strong></a> more users recommend this</div>\n");
                html.Append("</td>\n</tr>\n</table>\n");
            }
            html.Append("</div>\n</body>\n</html>\n");
            return html.ToString();
        }
    }
}
