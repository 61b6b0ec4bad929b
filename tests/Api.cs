using System;
using System.Net.Http;
using System.Text;
using CryptoSignerV1;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// One collection for all tests, since the log is one static text box and the user store one folder.
/// </summary>
[CollectionDefinition("Api")]
public class ApiCollection : ICollectionFixture<Api> { }

/// <summary>
/// The program's API, served through its own Startup on a port of the tests' own while the tests run.
/// </summary>
public class Api : IDisposable
{
    public const string Url = "http://localhost:3017/api/Signer/";
    private static readonly HttpClient Client = new HttpClient();
    private readonly IDisposable _host = WebApp.Start<Startup>("http://localhost:3017");

    public void Dispose() => _host.Dispose();

    public static HttpResponseMessage Send(HttpMethod method, string action, string origin = null, string body = "")
    {
        var request = new HttpRequestMessage(method, Url + action) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if (origin != null)
            request.Headers.Add("Origin", origin);
        return Send(request);
    }

    public static HttpResponseMessage Send(HttpRequestMessage request)
    {
        return Client.SendAsync(request).Result;
    }

    public static JObject Post(string action, object body)
    {
        return JObject.Parse(Send(HttpMethod.Post, action, body: JsonConvert.SerializeObject(body)).Content.ReadAsStringAsync().Result);
    }
}
