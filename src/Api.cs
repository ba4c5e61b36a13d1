/*
 * Scrapes a novel site rooted at BaseUrl by fetching HTML pages with EasyHttp and reading them
 * with CsQuery selectors. Search walks the paged search results into SearchResult records. The
 * BookID it yields feeds CheckHasChapters and GetChapters, which both read the same chapter index
 * page, and each Chapter.Link is then passed to GetChapterInfo for a chapter's title and text.
 * GetFile saves a book's download straight to a local file. Each call builds its own HttpClient,
 * and the async methods run the blocking requests on the thread pool through Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsQuery;
using System.Web;
using EasyHttp.Http;

namespace NovelP
{
    public class Api
    {
        /// <summary>
        /// Request URLs are built by plain concatenation such as BaseUrl + bookid + "/txt.html", so
        /// this value needs its trailing slash for the paths to join.
        /// </summary>
        public string BaseUrl { get; set; } = "http://www.52sobook.com/";

        /// <summary>
        /// Runs once before any member of the type is used, registering the code-page encodings so
        /// that Encoding.GetEncoding("gb2312") in Search can resolve; .NET Core does not provide
        /// that encoding without this provider.
        /// </summary>
        static Api()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public async Task<List<SearchResult>> Search(string bookname)
        {
            var result = new List<SearchResult>();

            HttpClient httpClient = new HttpClient();
            // The site takes the search text as percent-encoded GB2312 bytes. ToUpper turns the
            // hex digits upper case, so a byte written as %d5 becomes %D5. Any ASCII letters in
            // the name are upper-cased as well.
            var booknm = HttpUtility.UrlEncode(bookname, Encoding.GetEncoding("gb2312")).ToUpper();

            return await Task.Run(() => 
            {
                //循环查询100页
                for (int n = 0; n < 100; n++)
                {
                    // Pages are numbered from 1, so n + 1 requests pages 1 through 100. The loop
                    // stops early at the first page that has no .search-list element.
                    var response = httpClient.Get(string.Format("{0}pdnovel.php?mod=search&ac=name&srchtxt={1}&searchsubmit=yes&page={2}", BaseUrl, booknm, n + 1));

                    var html = response.RawText;
                    CQ cq = CQ.CreateDocument(html);
                    List<IDomObject> searchlist = cq.Select(".search-list").ToList();

                    if (searchlist != null && searchlist.Count > 0)
                    {
                        foreach (var item in searchlist)
                        {
                            // Fields are read by fixed child positions. The first child is a link
                            // whose href gives the id, so "/1234/" becomes "1234", and whose own
                            // first child is the cover image. The second child holds the name and
                            // author, and the third holds the status and category. A result block
                            // with fewer children makes ToList()[i] throw here.
                            string _img = item.ChildElements.ToList()[0].ChildElements.ToList()[0].GetAttribute("src");
                            string _bookid = item.ChildElements.ToList()[0].GetAttribute("href").Replace("/", "");
                            string _bookname = HttpUtility.HtmlDecode(item.ChildElements.ToList()[1].ChildElements.ToList()[0].ChildElements.ToList()[0].InnerText);
                            string _authnm = HttpUtility.HtmlDecode(item.ChildElements.ToList()[1].ChildElements.ToList()[1].ChildElements.ToList()[0].InnerText);
                            string _cat = HttpUtility.HtmlDecode(item.ChildElements.ToList()[2].ChildElements.ToList()[1].ChildElements.ToList()[1].InnerText);
                            string _status = HttpUtility.HtmlDecode(item.ChildElements.ToList()[2].ChildElements.ToList()[0].ChildElements.ToList()[0].InnerText);

                            // Img is prefixed with BaseUrl, so the scraped src is treated as a
                            // path relative to the site root.
                            SearchResult searchResult = new SearchResult()
                            {
                                BookID = _bookid,
                                Img = BaseUrl + _img,
                                BookName = _bookname,
                                Author = _authnm,
                                Cat = _cat,
                                State = _status
                            };
                            result.Add(searchResult);
                        }
                    }
                    else
                    {
                        //查询完最后一页退出循环
                        break;
                    }
                }

                return result;
            });
        }

        public async Task<bool> CheckHasChapters(string bookid)
        {
            HttpClient httpClient = new HttpClient();

            return await Task.Run(() =>
            {
                // A book's chapter index lives at bookid/txt.html. The book counts as having
                // chapters when at least one anchor sits under #list dl dd.
                var response = httpClient.Get(BaseUrl + bookid + "/txt.html");

                var html = response.RawText;
                CQ cq = CQ.CreateDocument(html);
                List<IDomObject> chapterlist = cq.Select("#list dl dd a").ToList();

                if (chapterlist != null && chapterlist.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        public async Task<ChapterInfo> GetChapterInfo(string link)
        {
            HttpClient httpClient = new HttpClient();

            return await Task.Run(() => 
            {
                // link is appended to BaseUrl unchanged, so it is expected in the href form stored
                // in Chapter.Link.
                var response = httpClient.Get(BaseUrl + link);

                var html = response.RawText;
                CQ cq = CQ.CreateDocument(html);

                var chapterTitle = cq[".bookname h1"].Text();
                var chapterContent = cq["#content"].Text();

                ChapterInfo chapterInfo = new ChapterInfo()
                {
                    Title = chapterTitle,
                    Content = chapterContent
                };

                return chapterInfo;
            });
        }

        /// <summary>
        /// Reads the same index page as CheckHasChapters and returns chapters in page order, each
        /// with its raw href and decoded anchor text. If no anchors are found, the result is an
        /// empty list rather than null.
        /// </summary>
        public async Task<List<Chapter>> GetChapters(string bookid)
        {
            HttpClient httpClient = new HttpClient();
            var result = new List<Chapter>();

            return await Task.Run(() =>
            {
                var response = httpClient.Get(BaseUrl + bookid + "/txt.html");

                var html = response.RawText;
                CQ cq = CQ.CreateDocument(html);
                List<IDomObject> chapterlist = cq.Select("#list dl dd a").ToList();

                if (chapterlist != null && chapterlist.Count > 0)
                {
                    foreach (var item in chapterlist)
                    {
                        var link = item.GetAttribute("href");
                        var chapterName = HttpUtility.HtmlDecode(item.InnerText);

                        Chapter chapter = new Chapter()
                        {
                            ChapterName = chapterName,
                            Link = link
                        };
                        result.Add(chapter);
                    }
                }

                return result;
            });
        }

        public bool GetFile(string bookid,string type,string booknm)
        {
            // Removes every "dm" occurrence, so an id such as "dm1234" becomes "1234" for the
            // novelid parameter.
            bookid = bookid.Replace("dm", "");
            HttpClient httpClient = new HttpClient();

            // Unlike the other members, this runs synchronously. GetAsFile writes the response to
            // the path booknm, and success is reported only for HTTP 200.
            var response = httpClient.GetAsFile(BaseUrl+ "pdnovel.php?mod=download&novelid=" + bookid + "&type=" + type, booknm);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Title and text of one chapter page, filled by GetChapterInfo.
    /// </summary>
    public class ChapterInfo
    {
        public string Title { get; set; }

        public string Content { get; set; }
    }

    /// <summary>
    /// One entry of a book's chapter index. Link is appended to BaseUrl by GetChapterInfo.
    /// </summary>
    public class Chapter
    {
        public string Link { get; set; }

        public string ChapterName { get; set; }
    }

    /// <summary>
    /// One book found by Search. BookID is the value that CheckHasChapters, GetChapters and GetFile
    /// take, and Img is already prefixed with BaseUrl.
    /// </summary>
    public class SearchResult
    {
        public string Img { get; set; }

        public string BookID { get; set; }

        public string BookName { get; set; }

        public string Author { get; set; }

        public string Cat { get; set; }

        public string State { get; set; }
    }
}
