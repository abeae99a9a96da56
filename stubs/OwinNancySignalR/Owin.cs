// Stand-in for OWIN self-hosting (Owin.IAppBuilder, Microsoft.Owin, Microsoft.Owin.Builder and
// Microsoft.Owin.Hosting.WebApp over HttpListener). Written from 004's callers: a startup class's
// Configuration(IAppBuilder) adds handlers in order, and each request goes to the first handler
// that takes it; the rest get 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>
        /// Adds a handler; it returns true when it has answered the request.
        /// </summary>
        IAppBuilder Use(Func<IOwinContext, bool> handler);
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        HttpListenerRequest Request { get; }
        HttpListenerResponse Response { get; }
        /// <summary>
        /// The request path without query, e.g. "/WebController/remote.js".
        /// </summary>
        string Path { get; }
        void Write(int status, string contentType, byte[] body);
    }

    public class OwinContext : IOwinContext
    {
        private readonly HttpListenerContext context;

        public OwinContext(HttpListenerContext context)
        {
            this.context = context;
        }

        public HttpListenerRequest Request => context.Request;
        public HttpListenerResponse Response => context.Response;
        public string Path => Uri.UnescapeDataString(context.Request.Url.AbsolutePath);

        public void Write(int status, string contentType, byte[] body)
        {
            Response.StatusCode = status;
            Response.ContentType = contentType;
            Response.ContentLength64 = body.Length;
            Response.OutputStream.Write(body, 0, body.Length);
        }

        public string ReadBody()
        {
            using (var reader = new StreamReader(Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }

    internal static class LoadedTypes
    {
        /// <summary>
        /// The concrete types of the loaded assemblies that derive from baseType. Types that cannot
        /// load (e.g. deriving from a library missing here) are left out.
        /// </summary>
        internal static IEnumerable<Type> Deriving(Type baseType)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => { try { return baseType.IsAssignableFrom(t) && !t.IsAbstract; } catch (Exception) { return false; } })
                .ToArray();
        }
    }
}

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<IOwinContext, bool>> handlers = new List<Func<IOwinContext, bool>>();

        public IAppBuilder Use(Func<IOwinContext, bool> handler)
        {
            handlers.Add(handler);
            return this;
        }

        internal void Handle(IOwinContext context)
        {
            foreach (var handler in handlers)
                if (handler(context))
                    return;
            context.Write(404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Listens on url (e.g. "http://+:8080/") and hands each request, on a thread of its own,
        /// to the pipeline that TStartup.Configuration(IAppBuilder) builds. Dispose stops it.
        /// </summary>
        public static IDisposable Start<TStartup>(string url) where TStartup : new()
        {
            var app = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(new TStartup(), new object[] { app });
            return new Server(url, app);
        }

        private class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public Server(string url, AppBuilder app)
            {
                listener.Prefixes.Add(url);
                listener.Start();
                new Thread(() => Listen(app)) { IsBackground = true, Name = "WebApp " + url }.Start();
            }

            private void Listen(AppBuilder app)
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    // Long-polls hold their request for a while, so each request gets its own thread.
                    new Thread(() => Serve(app, context)) { IsBackground = true }.Start();
                }
            }

            private static void Serve(AppBuilder app, HttpListenerContext context)
            {
                var owinContext = new OwinContext(context);
                try
                {
                    app.Handle(owinContext);
                }
                catch (Exception e)
                {
                    try { owinContext.Write(500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
