/*
 * Console walk-through of the Api, taking the site's base URL and a search term as its two
 * arguments: it prints every hit and whether it has chapters, then lists the chapters of the first
 * hit that has any, prints that book's opening chapter and downloads its text.
 */
using System;
using System.Threading.Tasks;
using NovelP;

namespace Example
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var api = new Api { BaseUrl = args[0] };
            var books = await api.Search(args[1]);
            Console.WriteLine("Found {0} book(s)", books.Count);
            SearchResult first = null;
            foreach (var book in books)
            {
                var hasChapters = await api.CheckHasChapters(book.BookID);
                Console.WriteLine("{0} {1} {2} {3} {4} {5} has chapters: {6}", book.BookID, book.BookName, book.Author, book.Cat, book.State, book.Img, hasChapters);
                // Keeps the first book that has chapters, since later books never replace a
                // non-null first.
                first = first ?? (hasChapters ? book : null);
            }
            if (first == null)
            {
                return;
            }
            var chapters = await api.GetChapters(first.BookID);
            foreach (var chapter in chapters)
            {
                Console.WriteLine("{0} {1}", chapter.ChapterName, chapter.Link);
            }
            var info = await api.GetChapterInfo(chapters[0].Link);
            Console.WriteLine(info.Title);
            Console.WriteLine(info.Content);
            // The file is written under the book's name in the current directory.
            Console.WriteLine("GetFile: {0}", api.GetFile(first.BookID, "txt", first.BookName + ".txt"));
        }
    }
}
