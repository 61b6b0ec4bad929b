// Stand-in for the OWIN self-host (Owin, Microsoft.Owin.Hosting and Microsoft.AspNet.WebApi.Owin):
// WebApp.Start listens on the url with HttpListener and hands each request to the Web API
// HttpServer that UseWebApi was given.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(new HttpServer(configuration));
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var host = new ListenerHost(url);
            object startup = Activator.CreateInstance(typeof(TStartup), true);
            typeof(TStartup).GetMethod("Configuration").Invoke(startup, new object[] { host });
            host.Listen();
            return host;
        }
    }

    class ListenerHost : IAppBuilder, IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private HttpMessageInvoker _invoker;

        public ListenerHost(string url)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
        }

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _invoker = new HttpMessageInvoker((HttpMessageHandler)middleware);
            return this;
        }

        public async void Listen()
        {
            _listener.Start();
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private async void Answer(HttpListenerContext context)
        {
            HttpListenerRequest input = context.Request;
            HttpListenerResponse output = context.Response;
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(input.HttpMethod), input.Url);
                if (input.HasEntityBody)
                    request.Content = new StreamContent(input.InputStream);
                foreach (string name in input.Headers)
                    if (!request.Headers.TryAddWithoutValidation(name, input.Headers.GetValues(name)))
                        request.Content?.Headers.TryAddWithoutValidation(name, input.Headers.GetValues(name));

                HttpResponseMessage response = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false);
                byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                output.StatusCode = (int)response.StatusCode;
                var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                foreach (var header in headers.Where(h => h.Key != "Content-Length"))
                    if (header.Key == "Content-Type") output.ContentType = string.Join(", ", header.Value);
                    else output.AddHeader(header.Key, string.Join(", ", header.Value));
                output.ContentLength64 = body.Length;
                output.OutputStream.Write(body, 0, body.Length);
            }
            catch (ObjectDisposedException)
            {
                // The listener has already answered this request itself, as with its 411 Length Required.
            }
            catch (Exception)
            {
                output.StatusCode = 500;
            }
            finally
            {
                output.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            _invoker?.Dispose();
        }
    }
}
