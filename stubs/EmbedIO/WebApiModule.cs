// Stand-in for EmbedIO's Web API module (not served by the package registry): a new controller per
// request, routes from [Route], route parameters (string, int, bool, Guid; URL-decoded), [QueryField]
// parameters, and parameters of type WebServer and HttpListenerContext. Results are written as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    /// <summary>
    /// This attribute takes no arguments, so the query key is always the parameter's own name;
    /// EmbedIO's attribute can also name another field and ask for a 400 when that field is
    /// missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class QueryFieldAttribute : Attribute
    {
    }

    public abstract class WebApiController
    {
        public HttpContext HttpContext { get; internal set; }
        public HttpListenerRequest Request => HttpContext.Request;
        public HttpListenerResponse Response => HttpContext.Response;
    }

    public class WebApiModule
    {
        private readonly string _baseRoute;
        private readonly List<(HttpVerbs Verb, string[] Segments, Type Controller, MethodInfo Method)> _routes =
            new List<(HttpVerbs, string[], Type, MethodInfo)>();

        internal WebApiModule(string baseRoute)
        {
            _baseRoute = "/" + baseRoute.Trim('/');
        }

        public WebApiModule WithController<TController>() where TController : WebApiController, new()
        {
            foreach (var method in typeof(TController).GetMethods())
            {
                foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                {
                    _routes.Add((route.Verb, Split(route.Route), typeof(TController), method));
                }
            }
            // Literal routes before those with parameters, as "/sessions/submit" before "/sessions/{id}".
            _routes.Sort((a, b) => a.Segments.Count(IsParameter).CompareTo(b.Segments.Count(IsParameter)));
            return this;
        }

        internal async Task<bool> HandleRequestAsync(HttpContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!(path + "/").StartsWith(_baseRoute + "/"))
            {
                return false;
            }

            var segments = Split(path.Substring(_baseRoute.Length));
            var verb = (HttpVerbs)Enum.Parse(typeof(HttpVerbs), context.Request.HttpMethod, true);
            foreach (var route in _routes.Where(r => r.Verb == verb || r.Verb == HttpVerbs.Any))
            {
                var values = Match(route.Segments, segments);
                if (values == null)
                {
                    continue;
                }

                var controller = (WebApiController)Activator.CreateInstance(route.Controller);
                controller.HttpContext = context;
                var arguments = route.Method.GetParameters().Select(p => Bind(p, values, context)).ToArray();
                object result;
                try
                {
                    result = route.Method.Invoke(controller, arguments);
                    if (result is Task task)
                    {
                        await task.ConfigureAwait(false);
                        result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                    }
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }

                if (!context.IsHandled && route.Method.ReturnType != typeof(void) && route.Method.ReturnType != typeof(Task))
                {
                    await context.SendStringAsync(Swan.Formatters.Json.Serialize(result), "application/json").ConfigureAwait(false);
                }
                return true;
            }
            return false;
        }

        private static object Bind(ParameterInfo parameter, Dictionary<string, string> values, HttpContext context)
        {
            if (parameter.ParameterType == typeof(WebServer))
            {
                return context.Server;
            }
            if (parameter.ParameterType == typeof(HttpListenerContext))
            {
                return context.ListenerContext;
            }

            string value = parameter.GetCustomAttribute<QueryFieldAttribute>() != null
                ? context.Request.QueryString[parameter.Name]
                : values.GetValueOrDefault(parameter.Name);
            try
            {
                return Convert(value, parameter.ParameterType);
            }
            catch (FormatException)
            {
                throw HttpException.BadRequest($"The value '{value}' of '{parameter.Name}' is not a {parameter.ParameterType.Name}");
            }
        }

        private static object Convert(string value, Type type)
        {
            if (value == null || type == typeof(string))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(value);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(value);
            }
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static Dictionary<string, string> Match(string[] route, string[] segments)
        {
            if (route.Length != segments.Length)
            {
                return null;
            }
            var values = new Dictionary<string, string>();
            for (var i = 0; i < route.Length; i++)
            {
                var segment = Uri.UnescapeDataString(segments[i]);
                if (IsParameter(route[i]))
                {
                    values[route[i].Trim('{', '}')] = segment;
                }
                else if (!string.Equals(route[i], segment, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return values;
        }

        private static bool IsParameter(string segment) => segment.StartsWith("{") && segment.EndsWith("}");

        private static string[] Split(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
