// Stand-in for the EmbedIO web server (not served by the package registry), on System.Net.HttpListener:
// Web API modules of controllers routed by [Route], a static folder, CORS headers and an HTTP exception
// handler; JSON goes through Swan.Formatters.Json. Only what the client's controllers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EmbedIO.Files;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public enum HttpVerbs
    {
        Any,
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put
    }

    public delegate Task HttpExceptionHandlerCallback(HttpContext context, HttpException httpException);

    public class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<WebApiModule> _apiModules = new List<WebApiModule>();
        private FileModule _fileModule;
        private HttpExceptionHandlerCallback _onHttpException = HttpExceptionHandler.Default;
        private string _corsOrigins;
        private string _corsHeaders;
        private string _corsMethods;

        public WebServer(string urlPrefix)
        {
            _listener.Prefixes.Add(urlPrefix);
        }

        /// <summary>
        /// The three strings are added unchanged to every response; EmbedIO's CORS module instead
        /// checks the request's Origin header against the listed origins.
        /// </summary>
        public WebServer WithCors(string origins, string headers, string methods)
        {
            _corsOrigins = origins;
            _corsHeaders = headers;
            _corsMethods = methods;
            return this;
        }

        // The client keeps no state in web sessions, so there is nothing to manage.
        public WebServer WithLocalSessionManager()
        {
            return this;
        }

        public WebServer WithWebApi(string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute);
            configure(module);
            _apiModules.Add(module);
            return this;
        }

        /// <summary>
        /// isImmutable is ignored, and a second call replaces the earlier folder instead of adding
        /// another module as EmbedIO does.
        /// </summary>
        public WebServer WithStaticFolder(string baseRoute, string fileSystemPath, bool isImmutable, Action<FileModule> configure = null)
        {
            _fileModule = new FileModule(baseRoute, fileSystemPath);
            configure?.Invoke(_fileModule);
            return this;
        }

        public WebServer HandleHttpException(HttpExceptionHandlerCallback handler)
        {
            _onHttpException = handler;
            return this;
        }

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            _listener.Start();
            using (cancellationToken.Register(() => _listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested && _listener.IsListening)
                {
                    HttpListenerContext listenerContext;
                    try
                    {
                        listenerContext = await _listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested || !_listener.IsListening)
                    {
                        break;
                    }
                    _ = Task.Run(() => HandleContextAsync(listenerContext));
                }
            }
        }

        private async Task HandleContextAsync(HttpListenerContext listenerContext)
        {
            var context = new HttpContext(this, listenerContext);
            if (_corsOrigins != null)
            {
                context.Response.AddHeader("Access-Control-Allow-Origin", _corsOrigins);
                context.Response.AddHeader("Access-Control-Allow-Headers", _corsHeaders);
                context.Response.AddHeader("Access-Control-Allow-Methods", _corsMethods);
            }

            try
            {
                // Every OPTIONS request gets a 200 without routing, even when no CORS was set up.
                if (context.Request.HttpMethod == "OPTIONS")
                {
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                }
                else if (!await HandleRequestAsync(context).ConfigureAwait(false))
                {
                    throw HttpException.NotFound();
                }
            }
            catch (HttpException ex)
            {
                await HandleHttpExceptionAsync(context, ex).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other exception goes through the same HTTP exception handler as a 500
                // carrying the exception's message; EmbedIO has a separate handler for unhandled
                // exceptions.
                await HandleHttpExceptionAsync(context, new HttpException((int)HttpStatusCode.InternalServerError, ex.Message)).ConfigureAwait(false);
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the response was already closed by a handler
                }
            }
        }

        /// <summary>
        /// API modules are always tried before the static folder, whatever order they were added
        /// in; EmbedIO tries its modules in the order they were added.
        /// </summary>
        private async Task<bool> HandleRequestAsync(HttpContext context)
        {
            foreach (var module in _apiModules)
            {
                if (await module.HandleRequestAsync(context).ConfigureAwait(false))
                {
                    return true;
                }
            }
            return _fileModule != null && await _fileModule.HandleRequestAsync(context).ConfigureAwait(false);
        }

        private async Task HandleHttpExceptionAsync(HttpContext context, HttpException exception)
        {
            try
            {
                await _onHttpException(context, exception).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }
    }

    public class HttpContext
    {
        internal HttpContext(WebServer server, HttpListenerContext listenerContext)
        {
            Server = server;
            ListenerContext = listenerContext;
        }

        public WebServer Server { get; }
        public HttpListenerContext ListenerContext { get; }
        public HttpListenerRequest Request => ListenerContext.Request;
        public HttpListenerResponse Response => ListenerContext.Response;
        public string RequestedPath => Request.Url.AbsolutePath;
        public bool IsHandled { get; private set; }

        public TextReader OpenRequestText()
        {
            return new StreamReader(Request.InputStream, Request.ContentEncoding ?? Encoding.UTF8);
        }

        public Stream OpenResponseStream()
        {
            IsHandled = true;
            return Response.OutputStream;
        }

        public async Task<T> GetRequestDataAsync<T>()
        {
            string body;
            using (var reader = OpenRequestText())
            {
                body = await reader.ReadToEndAsync().ConfigureAwait(false);
            }
            try
            {
                return Swan.Formatters.Json.Deserialize<T>(body);
            }
            catch (FormatException)
            {
                throw HttpException.BadRequest("Expected request body to be deserializable.");
            }
        }

        public void Redirect(string location, int statusCode = (int)HttpStatusCode.Found)
        {
            Response.StatusCode = statusCode;
            Response.RedirectLocation = location;
            IsHandled = true;
        }

        public async Task SendStringAsync(string content, string contentType)
        {
            var buffer = Encoding.UTF8.GetBytes(content);
            Response.ContentType = contentType;
            Response.ContentLength64 = buffer.Length;
            using (var stream = OpenResponseStream())
            {
                await stream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            }
        }
    }

    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message = null) : base(message ?? ((HttpStatusCode)statusCode).ToString())
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public static HttpException NotFound(string message = null) => new HttpException((int)HttpStatusCode.NotFound, message);

        public static HttpException BadRequest(string message = null) => new HttpException((int)HttpStatusCode.BadRequest, message);
    }

    public static class HttpExceptionHandler
    {
        public static Task Default(HttpContext context, HttpException exception)
        {
            context.Response.StatusCode = exception.StatusCode;
            return context.SendStringAsync(Swan.Formatters.Json.Serialize(new { code = exception.StatusCode, message = exception.Message }), "application/json");
        }
    }
}

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }
        public string Route { get; }
    }
}

namespace EmbedIO.Files
{
    public class FileModule
    {
        private readonly string _baseRoute;
        private readonly string _fileSystemPath;

        internal FileModule(string baseRoute, string fileSystemPath)
        {
            _baseRoute = baseRoute;
            _fileSystemPath = Path.GetFullPath(fileSystemPath);
        }

        // Files are read at each request; the front end's folder is small, so nothing is kept in memory.
        public FileModule WithContentCaching(bool value)
        {
            return this;
        }

        internal async Task<bool> HandleRequestAsync(HttpContext context)
        {
            var path = context.RequestedPath;
            if (!path.StartsWith(_baseRoute) || (context.Request.HttpMethod != "GET" && context.Request.HttpMethod != "HEAD"))
            {
                return false;
            }

            var file = Path.GetFullPath(Path.Combine(_fileSystemPath, Uri.UnescapeDataString(path.Substring(_baseRoute.Length))));
            if (Directory.Exists(file))
            {
                file = Path.Combine(file, "index.html");
            }
            if (!file.StartsWith(_fileSystemPath) || !File.Exists(file))
            {
                return false;
            }

            var buffer = await File.ReadAllBytesAsync(file).ConfigureAwait(false);
            context.Response.ContentType = ContentType(Path.GetExtension(file));
            context.Response.ContentLength64 = buffer.Length;
            using (var stream = context.OpenResponseStream())
            {
                await stream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            }
            return true;
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".html": return "text/html; charset=utf-8";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".json": return "application/json";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".svg": return "image/svg+xml";
                default: return "application/octet-stream";
            }
        }
    }
}
