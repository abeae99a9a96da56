// Stand-in for Nancy, Nancy.Owin and its Razor view engine. Written from 004's callers: a
// bootstrapper that configures static-content and view-location conventions, modules whose
// routes answer with a view, JSON, a stream or a status code and read the request's query, and
// UseNancy on the OWIN pipeline. Views are served as the files the conventions name (plain HTML,
// nothing is rendered into them).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Owin;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Owin;
using Nancy.TinyIoc;
using Nancy.ViewEngines;
using Nancy.ViewEngines.Razor;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nancy
{
    /// <summary>
    /// Requests go first through the static-content conventions and then through modules that are
    /// built fresh for each request and matched by exact path. A view result becomes the file that
    /// the first matching view-location convention names. UseNancy must call Initialise before
    /// Handle sees any request.
    /// </summary>
    public class NancyContext
    {
        public NancyContext(string path, NameValueCollection query)
        {
            Path = path;
            Request = new Request { Query = query };
        }

        public string Path { get; }
        public Request Request { get; }
    }

    public class Request
    {
        /// <summary>
        /// The query's values by name, decoded ("+" is a space); null for a name not given.
        /// </summary>
        public NameValueCollection Query { get; internal set; }
    }

    public enum HttpStatusCode
    {
        Forbidden = 403,
        NotFound = 404
    }

    public static class MimeTypes
    {
        /// <summary>
        /// Extensions not listed here fall back to application/octet-stream, whereas Nancy's own
        /// table knows many more types, such as .svg or .json.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".js": return "application/javascript; charset=utf-8";
                case ".css": return "text/css; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }
    }

    public class Response
    {
        public int StatusCode { get; set; } = 200;
        public string ContentType { get; set; } = "text/html; charset=utf-8";
        public byte[] Contents { get; set; } = new byte[0];

        internal static Response FromFile(string file)
        {
            return new Response { ContentType = MimeTypes.GetMimeType(file), Contents = File.ReadAllBytes(file) };
        }

        public static implicit operator Response(HttpStatusCode statusCode)
        {
            return new Response { StatusCode = (int)statusCode, ContentType = "text/plain", Contents = Encoding.UTF8.GetBytes(statusCode.ToString()) };
        }
    }

    public interface IResponseFormatter
    {
    }

    public static class FormatterExtensions
    {
        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model)
        {
            // Property names in camel case, as Nancy's default serializer writes them.
            var settings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            return new Response { ContentType = "application/json; charset=utf-8", Contents = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model, settings)) };
        }
    }

    /// <summary>
    /// Routes are literal paths (the query aside); a handler returns a Response or a view from
    /// View[name]. A module is made for each request, which its routes read from Request.
    /// </summary>
    public abstract class NancyModule
    {
        internal readonly Dictionary<string, Func<object, object>> GetRoutes = new Dictionary<string, Func<object, object>>(StringComparer.OrdinalIgnoreCase);

        protected NancyModule()
        {
            Get = new RouteBuilder(GetRoutes);
            View = new ViewRenderer();
        }

        public RouteBuilder Get { get; }
        public ViewRenderer View { get; }
        public Request Request { get; internal set; }
        public IResponseFormatter Response { get; } = new ResponseFormatter();

        private class ResponseFormatter : IResponseFormatter
        {
        }

        public class RouteBuilder
        {
            private readonly Dictionary<string, Func<object, object>> routes;

            internal RouteBuilder(Dictionary<string, Func<object, object>> routes)
            {
                this.routes = routes;
            }

            public Func<object, object> this[string path]
            {
                set { routes[path] = value; }
            }
        }

        public class ViewRenderer
        {
            public object this[string viewName] => new View(viewName, null);
            public object this[string viewName, object model] => new View(viewName, model);
        }
    }

    internal class View
    {
        public View(string name, object model)
        {
            Name = name;
            Model = model;
        }

        public string Name { get; }
        public object Model { get; }
    }

    public class DefaultNancyBootstrapper
    {
        private readonly List<Type> modules = new List<Type>();

        protected NancyConventions Conventions { get; } = new NancyConventions();

        protected virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        internal void Initialise()
        {
            ConfigureConventions(Conventions);
            ApplicationStartup(new TinyIoCContainer(), new Pipelines());
            modules.AddRange(LoadedTypes.Deriving(typeof(NancyModule)));
        }

        /// <summary>
        /// Static content first, then the modules' routes; null when nothing answers.
        /// </summary>
        internal Response Handle(NancyContext context)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var convention in Conventions.StaticContentsConventions)
            {
                var response = convention(context, root);
                if (response != null)
                    return response;
            }
            foreach (var type in modules)
            {
                // Each module is built through its parameterless constructor, so a module whose
                // constructor takes dependencies fails here, unlike Nancy, which resolves them
                // from its container.
                var module = (NancyModule)Activator.CreateInstance(type);
                module.Request = context.Request;
                if (!module.GetRoutes.TryGetValue(context.Path, out var route))
                    continue;
                // The handler always gets null, where Nancy passes the route's captured
                // parameters; with literal routes there are none to capture.
                var result = route(null);
                if (result is View view)
                    return RenderView(root, view, context);
                return result as Response;
            }
            return null;
        }

        private Response RenderView(string root, View view, NancyContext context)
        {
            var locationContext = new ViewLocationContext { Context = context };
            foreach (var convention in Conventions.ViewLocationConventions)
            {
                var location = Path.Combine(root, convention(view.Name, view.Model, locationContext));
                foreach (var file in new[] { location, location + ".html", location + ".cshtml" })
                    if (File.Exists(file))
                        return Response.FromFile(file);
            }
            return new Response { StatusCode = 500, ContentType = "text/plain", Contents = System.Text.Encoding.UTF8.GetBytes("View " + view.Name + " not found.") };
        }

        private class Pipelines : IPipelines
        {
        }
    }
}

namespace Nancy.Responses
{
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            // The source is read to the end when the response is constructed, while Nancy's
            // StreamResponse opens and copies it only when the response is written.
            using (var stream = source())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Contents = copy.ToArray();
            }
        }
    }
}

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } = new List<Func<NancyContext, string, Response>>();
        public IList<Func<string, object, ViewLocationContext, string>> ViewLocationConventions { get; } = new List<Func<string, object, ViewLocationContext, string>>();
    }

    public static class StaticContentConventionBuilder
    {
        /// <summary>
        /// Serves the files under contentPath (relative to the application folder) for request
        /// paths starting with "/" + requestedPath + "/"; no path may climb out of that folder.
        /// </summary>
        public static Func<NancyContext, string, Response> AddDirectory(string requestedPath, string contentPath)
        {
            var prefix = "/" + requestedPath.Trim('/') + "/";
            return (context, root) =>
            {
                if (!context.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return null;
                var folder = Path.GetFullPath(Path.Combine(root, contentPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var file = Path.GetFullPath(Path.Combine(folder, context.Path.Substring(prefix.Length)));
                return file.StartsWith(folder) && File.Exists(file) ? Response.FromFile(file) : null;
            };
        }
    }
}

namespace Nancy.ViewEngines
{
    public class ViewLocationContext
    {
        public NancyContext Context { get; set; }
    }
}

namespace Nancy.ViewEngines.Razor
{
    /// <summary>
    /// Stands for the Razor engine; views here are plain HTML files served as they are.
    /// </summary>
    public class RazorViewEngine
    {
        public override string ToString()
        {
            return "Plain HTML view engine (extensions html, cshtml)";
        }
    }
}

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
        public T Resolve<T>() where T : class, new()
        {
            return new T();
        }
    }
}

namespace Nancy.Owin
{
    public class NancyOptions
    {
        public DefaultNancyBootstrapper Bootstrapper { get; set; }
    }
}

namespace Owin
{
    public static class NancyExtensions
    {
        /// <summary>
        /// Lets the bootstrapper's static content and modules answer what earlier handlers left.
        /// </summary>
        public static IAppBuilder UseNancy(this IAppBuilder app, Action<NancyOptions> configure)
        {
            var options = new NancyOptions();
            configure(options);
            var bootstrapper = options.Bootstrapper ?? new DefaultNancyBootstrapper();
            bootstrapper.Initialise();
            return app.Use(context =>
            {
                var response = bootstrapper.Handle(new NancyContext(context.Path, context.Request.QueryString));
                // A request that no convention or route answers passes on to later handlers,
                // whereas Nancy's OWIN host by default answers it with 404 itself.
                if (response == null)
                    return false;
                context.Write(response.StatusCode, response.ContentType, response.Contents);
                return true;
            });
        }
    }
}
