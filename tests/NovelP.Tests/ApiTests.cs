using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NovelP;
using Xunit;

namespace NovelP.Tests
{
    public class ApiTests
    {
        static readonly Api api = StartSite();

        // Started before any page is parsed: AngleSharp registers the code pages when it parses,
        // which would hide a Search that does not register them itself.
        static readonly Task<List<SearchResult>> starSearch = api.Search("星河");

        static Api StartSite()
        {
            // Binding to port 0 lets the OS pick a free port, and stopping the listener frees it
            // for the site's HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            SoBookSite.Site.Start(prefix, "books.json");
            return new Api { BaseUrl = prefix };
        }

        [Fact]
        public async Task SearchWalksEveryResultPage()
        {
            // The site serves two results a page, so three hits (dm1 and dm2, then dm3) show
            // Search fetched a second page.
            var found = await starSearch;

            Assert.Equal(new[]
            {
                "dm1 星河大帝 青山客 玄幻 连载中 " + api.BaseUrl + "cover/dm1.jpg",
                "dm2 星河战舰 李云 科幻 已完结 " + api.BaseUrl + "cover/dm2.jpg",
                "dm3 逆转星河 王小石 都市 连载中 " + api.BaseUrl + "cover/dm3.jpg"
            }, found.Select(b => $"{b.BookID} {b.BookName} {b.Author} {b.Cat} {b.State} {b.Img}"));
            // A term that matches no book gives an empty list, not null.
            Assert.Empty(await api.Search("无此书"));
        }

        [Fact]
        public async Task CheckHasChaptersTellsBooksWithoutChapters()
        {
            Assert.True(await api.CheckHasChapters("dm1"));
            Assert.False(await api.CheckHasChapters("dm3"));
        }

        [Fact]
        public async Task GetChaptersListsNamesAndLinksInOrder()
        {
            var chapters = await api.GetChapters("dm1");

            // Links are expected exactly as the index page writes them, relative and in chapter
            // order.
            Assert.Equal(new[] { "第一章 少年 dm1/1.html", "第二章 出山 dm1/2.html" }, chapters.Select(c => c.ChapterName + " " + c.Link));
            Assert.Empty(await api.GetChapters("dm3"));
        }

        [Fact]
        public async Task GetChapterInfoReadsTitleAndLines()
        {
            var chapter = await api.GetChapterInfo((await api.GetChapters("dm1"))[0].Link);

            Assert.Equal("第一章 少年", chapter.Title);
            Assert.Equal("山村里住着一个少年。\n他每夜都看着星河。", chapter.Content);
        }

        [Fact]
        public void GetFileSavesTheBookText()
        {
            // The download joins each chapter's title and text with newlines, so dm2's single
            // chapter gives title, newline, text, newline.
            Assert.True(api.GetFile("dm2", "txt", "dm2.txt"));
            Assert.Equal("第一章 起航\n战舰驶向星河深处。\n", File.ReadAllText("dm2.txt"));
            // The site answers 404 for an unknown id, which GetFile reports as false.
            Assert.False(api.GetFile("dm9", "txt", "dm9.txt"));
        }
    }
}
