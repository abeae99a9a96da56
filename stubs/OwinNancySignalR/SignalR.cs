// Stand-in for ASP.NET SignalR 2 (Microsoft.AspNet.SignalR, its hubs and MapSignalR). Written from
// 004's callers: Hub<T> with Clients.Caller, [HubName], and
// GlobalHost.ConnectionManager.GetHubContext<THub, T>().Clients.All. Its own plain transport, all
// JSON over POST under /signalr/:
//   connect                                    -> {"connectionId": "..."}
//   send {connectionId, hub, method, args[]}   -> runs the hub method on a new hub instance
//   poll {connectionId}                        -> waits up to 20 s, then [{hub, method, args[]}, ...]
// Calls on a T proxy (Caller, All) become those messages for the caller's or every connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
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
            var message = JsonConvert.SerializeObject(new { hub = hubName, method = call.MethodName, args = call.InArgs });
            foreach (var connection in targets().ToArray())
                connection.Messages.Add(message);
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }

    internal class Connection
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
        public DateTime LastSeen = DateTime.UtcNow;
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
    /// The /signalr/ endpoint: connections, hub method calls and the long-poll.
    /// </summary>
    internal static class HubDispatcher
    {
        private static readonly TimeSpan PollWait = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan Forgotten = TimeSpan.FromMinutes(2);
        private static Dictionary<string, Type> hubs;

        public static bool Handle(IOwinContext context)
        {
            if (!context.Path.StartsWith("/signalr/", StringComparison.OrdinalIgnoreCase) || context.Request.HttpMethod != "POST")
                return false;
            var body = ((OwinContext)context).ReadBody();
            var request = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            object reply;
            switch (context.Path.Substring("/signalr/".Length).ToLowerInvariant())
            {
                case "connect":
                    // A page that stopped polling long ago is gone; its queue is dropped here.
                    foreach (var old in Connections.All.Where(c => DateTime.UtcNow - c.Value.LastSeen > Forgotten).ToArray())
                        Connections.All.TryRemove(old.Key, out _);
                    var id = Guid.NewGuid().ToString("N");
                    Connections.All[id] = new Connection();
                    reply = new { connectionId = id };
                    break;
                case "send":
                    Invoke((string)request["connectionId"], (string)request["hub"], (string)request["method"], (JArray)request["args"] ?? new JArray());
                    reply = new { };
                    break;
                case "poll":
                    reply = Poll((string)request["connectionId"]);
                    break;
                default:
                    return false;
            }
            context.Write(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)));
            return true;
        }

        private static void Invoke(string connectionId, string hubName, string methodName, JArray args)
        {
            if (!Connections.All.ContainsKey(connectionId ?? ""))
                throw new InvalidOperationException("Unknown connection.");
            if (!Hubs().TryGetValue(hubName ?? "", out var hubType))
                throw new InvalidOperationException("Unknown hub " + hubName + ".");
            var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            if (method == null)
                throw new InvalidOperationException("Unknown hub method " + methodName + ".");
            var hub = Activator.CreateInstance(hubType);
            ((IHub)hub).Bind(hubName, connectionId);
            var parameters = method.GetParameters();
            method.Invoke(hub, parameters.Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
        }

        private static JArray Poll(string connectionId)
        {
            var result = new JArray();
            if (!Connections.All.TryGetValue(connectionId ?? "", out var connection))
                throw new InvalidOperationException("Unknown connection.");
            connection.LastSeen = DateTime.UtcNow;
            if (connection.Messages.TryTake(out var first, PollWait))
            {
                result.Add(JToken.Parse(first));
                while (connection.Messages.TryTake(out var next))
                    result.Add(JToken.Parse(next));
            }
            connection.LastSeen = DateTime.UtcNow;
            return result;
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
