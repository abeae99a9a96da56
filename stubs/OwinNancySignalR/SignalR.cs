// Stand-in for ASP.NET SignalR 2 (Microsoft.AspNet.SignalR, its hubs and MapSignalR). Written from
// 004's callers: Hub<T> with Clients.Caller, [HubName], and
// GlobalHost.ConnectionManager.GetHubContext<THub, T>().Clients.All. It answers SignalR 2's
// long-polling transport as its clients (jquery.signalR and Microsoft.AspNet.SignalR.Client) send
// it, under /signalr/, with the values in the query and, for POSTs, as a form in the body:
//   negotiate                -> the connection's id and token, timeouts, long polling only
//   connect (long polling)   -> {"C": cursor, "S": 1, "M": []} at once
//   start                    -> {"Response": "started"}
//   send data={"H","M","A","I"} -> runs the hub method on a new hub instance: {"I"} or {"I","E"}
//   poll, reconnect          -> waits up to 20 s, then {"C": cursor, "M": [{"H","M","A"}, ...]}
//   abort                    -> drops the connection
//   ping                     -> {"Response": "pong"}
// Calls on a T proxy (Caller, All) become those messages for the caller's or every connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
    }

    internal class HubConnectionContext<T> : IHubCallerConnectionContext<T>
    {
        private readonly string hubName;
        private readonly string connectionId;

        public HubConnectionContext(string hubName, string connectionId)
        {
            this.hubName = hubName;
            this.connectionId = connectionId;
        }

        public T All => ClientProxy.Create<T>(hubName, () => Connections.All.Values);
        public T Caller => ClientProxy.Create<T>(hubName,
            () => Connections.All.TryGetValue(connectionId, out var c) ? new[] { c } : new Connection[0]);
    }

    /// <summary>
    /// Turns each call on the client interface into a message queued for the target connections.
    /// </summary>
    internal class ClientProxy : RealProxy
    {
        private readonly string hubName;
        private readonly Func<IEnumerable<Connection>> targets;

        private ClientProxy(Type type, string hubName, Func<IEnumerable<Connection>> targets) : base(type)
        {
            this.hubName = hubName;
            this.targets = targets;
        }

        public static T Create<T>(string hubName, Func<IEnumerable<Connection>> targets)
        {
            return (T)new ClientProxy(typeof(T), hubName, targets).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var message = JsonConvert.SerializeObject(new { H = hubName, M = call.MethodName, A = call.InArgs });
            foreach (var connection in targets().ToArray())
                connection.Messages.Add(message);
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }

    internal class Connection
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
        public DateTime LastSeen = DateTime.UtcNow;
        public readonly CancellationTokenSource Aborted = new CancellationTokenSource();
        /// <summary>The number of messages handed out, the "C" of each reply.</summary>
        public long Cursor;
    }

    internal static class Connections
    {
        public static readonly ConcurrentDictionary<string, Connection> All = new ConcurrentDictionary<string, Connection>();
    }

    internal interface IHub
    {
        void Bind(string hubName, string connectionId);
    }

    /// <summary>
    /// The /signalr/ endpoint: negotiation, the long-polling transport and hub method calls.
    /// </summary>
    internal static class HubDispatcher
    {
        private static readonly TimeSpan PollWait = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan Forgotten = TimeSpan.FromMinutes(2);
        private static Dictionary<string, Type> hubs;

        public static bool Handle(IOwinContext context)
        {
            if (!context.Path.StartsWith("/signalr/", StringComparison.OrdinalIgnoreCase))
                return false;
            NameValueCollection values = new NameValueCollection(context.Request.QueryString);
            if (context.Request.HttpMethod == "POST")
                values.Add(HttpUtility.ParseQueryString(((OwinContext)context).ReadBody()));
            string token = values["connectionToken"];
            object reply;
            switch (context.Path.Substring("/signalr/".Length).ToLowerInvariant())
            {
                case "negotiate":
                    reply = Negotiate(values["clientProtocol"]);
                    break;
                case "connect":
                    reply = new { C = Find(token).Cursor.ToString(), S = 1, M = new object[0] };
                    break;
                case "start":
                    Find(token);
                    reply = new { Response = "started" };
                    break;
                case "poll":
                case "reconnect":
                    reply = Poll(Find(token));
                    break;
                case "send":
                    Find(token);
                    reply = Invoke(token, JObject.Parse(values["data"]));
                    break;
                case "abort":
                    // The abort also ends the connection's waiting poll.
                    if (Connections.All.TryRemove(token ?? "", out var aborted))
                        aborted.Aborted.Cancel();
                    context.Write(200, "text/plain", new byte[0]);
                    return true;
                case "ping":
                    reply = new { Response = "pong" };
                    break;
                default:
                    return false;
            }
            context.Write(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)));
            return true;
        }

        /// <summary>
        /// A new connection, whose id is also its token; the protocol is the client's own.
        /// </summary>
        private static object Negotiate(string clientProtocol)
        {
            // A page that stopped polling long ago is gone; its queue is dropped here.
            foreach (var old in Connections.All.Where(c => DateTime.UtcNow - c.Value.LastSeen > Forgotten).ToArray())
                Connections.All.TryRemove(old.Key, out _);
            var id = Guid.NewGuid().ToString();
            Connections.All[id] = new Connection();
            return new
            {
                Url = "/signalr",
                ConnectionToken = id,
                ConnectionId = id,
                KeepAliveTimeout = 20.0,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = PollWait.TotalSeconds,
                TryWebSockets = false,
                ProtocolVersion = clientProtocol,
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            };
        }

        private static Connection Find(string token)
        {
            if (!Connections.All.TryGetValue(token ?? "", out var connection))
                throw new InvalidOperationException("Unknown connection.");
            return connection;
        }

        /// <summary>
        /// Runs the hub call {"H": hub, "M": method, "A": args, "I": invocation id}; the reply
        /// carries its id, and the error where the call failed.
        /// </summary>
        private static object Invoke(string connectionId, JObject call)
        {
            string hubName = (string)call["H"], methodName = (string)call["M"], invocationId = (string)call["I"];
            JArray args = (JArray)call["A"] ?? new JArray();
            if (!Hubs().TryGetValue(hubName ?? "", out var hubType))
                return new { I = invocationId, E = "Unknown hub " + hubName + "." };
            var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            if (method == null)
                return new { I = invocationId, E = "Unknown hub method " + methodName + "." };
            var hub = Activator.CreateInstance(hubType);
            ((IHub)hub).Bind(HubName(hubType), connectionId);
            var parameters = method.GetParameters();
            try
            {
                method.Invoke(hub, parameters.Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                return new { I = invocationId, E = e.InnerException.Message };
            }
            return new { I = invocationId };
        }

        private static object Poll(Connection connection)
        {
            var messages = new JArray();
            connection.LastSeen = DateTime.UtcNow;
            try
            {
                if (connection.Messages.TryTake(out var first, (int)PollWait.TotalMilliseconds, connection.Aborted.Token))
                {
                    messages.Add(JToken.Parse(first));
                    while (connection.Messages.TryTake(out var next))
                        messages.Add(JToken.Parse(next));
                }
            }
            catch (OperationCanceledException)
            {
            }
            connection.LastSeen = DateTime.UtcNow;
            connection.Cursor += messages.Count;
            return new { C = connection.Cursor.ToString(), M = messages };
        }

        /// <summary>
        /// Every hub class in the loaded assemblies, by its HubName (or class name).
        /// </summary>
        internal static Dictionary<string, Type> Hubs()
        {
            if (hubs == null)
            {
                hubs = LoadedTypes.Deriving(typeof(IHub)).ToDictionary(HubName, StringComparer.OrdinalIgnoreCase);
            }
            return hubs;
        }

        internal static string HubName(Type hubType)
        {
            return hubType.GetCustomAttribute<HubNameAttribute>()?.HubName ?? hubType.Name;
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// A hub instance serves one call; Clients reaches the caller and every connection.
    /// </summary>
    public abstract class Hub<T> : IHub where T : class
    {
        public IHubCallerConnectionContext<T> Clients { get; private set; }

        void IHub.Bind(string hubName, string connectionId)
        {
            Clients = new HubConnectionContext<T>(hubName, connectionId);
        }
    }

    public interface IHubContext<T>
    {
        IHubConnectionContext<T> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext<T> GetHubContext<THub, T>() where T : class;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HubContextManager();

        private class HubContextManager : IConnectionManager
        {
            public IHubContext<T> GetHubContext<THub, T>() where T : class
            {
                return new HubContext<T> { Clients = new HubConnectionContext<T>(HubDispatcher.HubName(typeof(THub)), null) };
            }
        }

        private class HubContext<T> : IHubContext<T>
        {
            public IHubConnectionContext<T> Clients { get; set; }
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        /// <summary>
        /// Serves the hubs at /signalr/.
        /// </summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            return app.Use(HubDispatcher.Handle);
        }
    }
}
