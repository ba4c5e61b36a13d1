// Stand-in for the novel site that src/Api.cs reads, which no machine here reaches: serves, from a
// JSON file of books, the search, chapter index, chapter and download pages that Api requests.
// Start: dotnet run --project stubs/SoBookSite -- http://127.0.0.1:5252/ stubs/SoBookSite/books.json
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace SoBookSite
{
    public class Book
    {
        public string Id, Name, Author, Cat, State;
        public List<Chapter> Chapters;
    }

    public class Chapter
    {
        public string Title, Text;
    }

    public class Site
    {
        const int PageSize = 2;

        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix, string booksFile)
        {
            var books = JsonSerializer.Deserialize<List<Book>>(File.ReadAllText(booksFile), new JsonSerializerOptions { IncludeFields = true });
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var page = Page(books, context.Request.Url);
                    var body = Encoding.UTF8.GetBytes(page ?? "Not Found");
                    context.Response.StatusCode = page == null ? 404 : 200;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        static string Page(List<Book> books, Uri url)
        {
            var query = HttpUtility.ParseQueryString(url.Query, CodePagesEncodingProvider.Instance.GetEncoding("gb2312"));
            var path = url.AbsolutePath.Trim('/').Split('/');
            if (path[0] == "pdnovel.php" && query["mod"] == "search")
            {
                var matches = books.Where(b => b.Name.Contains(query["srchtxt"], StringComparison.OrdinalIgnoreCase));
                return string.Concat(matches.Skip((int.Parse(query["page"]) - 1) * PageSize).Take(PageSize).Select(b =>
                    $"<div class=\"search-list\"><a href=\"/{b.Id}/\"><img src=\"cover/{b.Id}.jpg\"></a>" +
                    $"<div><p><b>{Html(b.Name)}</b></p><p><i>{Html(b.Author)}</i></p></div>" +
                    $"<div><p><span>{Html(b.State)}</span></p><p><span>类别：</span><span>{Html(b.Cat)}</span></p></div></div>"));
            }
            if (path[0] == "pdnovel.php" && query["mod"] == "download")
            {
                var book = books.Find(b => b.Id == "dm" + query["novelid"]);
                return book == null || query["type"] != "txt" ? null : string.Concat(book.Chapters.Select(c => c.Title + "\n" + c.Text + "\n"));
            }
            var found = books.Find(b => path.Length == 2 && b.Id == path[0]);
            if (found == null)
            {
                return null;
            }
            if (path[1] == "txt.html")
            {
                return "<div id=\"list\"><dl>" + string.Concat(found.Chapters.Select((c, i) => $"<dd><a href=\"{found.Id}/{i + 1}.html\">{Html(c.Title)}</a></dd>")) + "</dl></div>";
            }
            var chapter = int.TryParse(path[1].Replace(".html", ""), out var n) && n >= 1 && n <= found.Chapters.Count ? found.Chapters[n - 1] : null;
            return chapter == null ? null : $"<div class=\"bookname\"><h1>{Html(chapter.Title)}</h1></div><div id=\"content\">{Html(chapter.Text)}</div>";
        }

        static string Html(string text) => WebUtility.HtmlEncode(text);
    }
}
