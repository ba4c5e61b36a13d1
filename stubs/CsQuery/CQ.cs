// Stand-in for the CsQuery package, which the NuGet registry here does not serve: only the members
// that src/Api.cs calls, handing the HTML parsing and CSS selection on to AngleSharp.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace CsQuery
{
    public class CQ : IEnumerable<IDomObject>
    {
        readonly IParentNode root;
        readonly List<IElement> elements;

        CQ(IParentNode root, IEnumerable<IElement> elements)
        {
            this.root = root;
            this.elements = elements.ToList();
        }

        /// <summary>
        /// The new document selects no elements here, so Text() gives an empty string; CsQuery
        /// selects the document itself.
        /// </summary>
        public static CQ CreateDocument(string html)
        {
            return new CQ(new HtmlParser().ParseDocument(html), new IElement[0]);
        }

        public CQ this[string selector] => Select(selector);

        public CQ Select(string selector)
        {
            return new CQ(root, root.QuerySelectorAll(selector));
        }

        public string Text()
        {
            return string.Concat(elements.Select(e => e.TextContent));
        }

        public IEnumerator<IDomObject> GetEnumerator()
        {
            return elements.Select(e => (IDomObject)new DomElement(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IDomObject
    {
        IEnumerable<IDomObject> ChildElements { get; }

        string InnerText { get; }

        string GetAttribute(string name);
    }

    class DomElement : IDomObject
    {
        readonly IElement element;

        public DomElement(IElement element)
        {
            this.element = element;
        }

        public IEnumerable<IDomObject> ChildElements => element.Children.Select(e => new DomElement(e));

        public string InnerText => element.TextContent;

        public string GetAttribute(string name) => element.GetAttribute(name);
    }
}
