/*
 * Pushes session messages to one websocket client for each connection. When a client opens, this
 * instance subscribes to SessionMessageReceived on the shared SocketEventSource from the
 * container, and it relays each string message to that client. On close it removes the handler,
 * which stops sending to the closed connection.
 */
using Serilog;
using garlaria.engine;
using garlaria.engine.messaging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace garlaria.engine.web.sessions
{
    public class SessionSocketServer : WebSocketBehavior
    {
        private static readonly ILogger logger = Serilog.Log.ForContext<SessionSocketServer>();
        private SocketEventSource eventSource;

        public SessionSocketServer()
        {
            logger.Information("Spinning up new SESSION websocket server");
            eventSource = ServiceContainer.Instance.Resolve<SocketEventSource>();
        }


        protected override void OnOpen()
        {
            base.OnOpen();

            eventSource.SessionMessageReceived += EventSource_MessageReceived;
        }

        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            // Without this removal the event source would keep calling a handler bound to a closed
            // session.
            eventSource.SessionMessageReceived -= EventSource_MessageReceived;
        }

        private void EventSource_MessageReceived(object sender, string message)
        {
            this.Send(message);
        }
    }
}
