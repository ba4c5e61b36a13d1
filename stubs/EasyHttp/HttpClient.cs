// Stand-in for the EasyHttp package, which the NuGet registry here does not serve: only the members
// that src/Api.cs calls, handing the requests on to System.Net.Http.
using System.IO;
using System.Net;

namespace EasyHttp.Http
{
    public class HttpClient
    {
        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        public HttpResponse Get(string url)
        {
            using (var response = client.GetAsync(url).Result)
            {
                return new HttpResponse { StatusCode = response.StatusCode, RawText = response.Content.ReadAsStringAsync().Result };
            }
        }

        public HttpResponse GetAsFile(string url, string filename)
        {
            using (var response = client.GetAsync(url).Result)
            {
                File.WriteAllBytes(filename, response.Content.ReadAsByteArrayAsync().Result);
                return new HttpResponse { StatusCode = response.StatusCode };
            }
        }
    }

    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string RawText { get; set; }
    }
}
