/*
 * Pushes system status messages to one websocket client for each connection. When a client opens,
 * this instance subscribes to StatusMessageReceived on the SocketEventSource resolved from the
 * container, and it forwards each string message to that client as it arrives. On close it
 * unsubscribes, so status messages stop reaching the closed connection.
 */
using Serilog;
using garlaria.engine;
using garlaria.engine.messaging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace garlaria.engine.web.system
{
    public class SystemSocketServer : WebSocketBehavior
    {
        private static readonly ILogger logger = Serilog.Log.ForContext<SystemSocketServer>();
        private SocketEventSource eventSource;

        public SystemSocketServer()
        {
            logger.Information("Spinning up new SYSTEM websocket server");
            eventSource = ServiceContainer.Instance.Resolve<SocketEventSource>();
        }


        protected override void OnOpen()
        {
            base.OnOpen();

            eventSource.StatusMessageReceived += EventSource_MessageReceived;
        }

        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            eventSource.StatusMessageReceived -= EventSource_MessageReceived;
        }

        private void EventSource_MessageReceived(object sender, string message)
        {
            this.Send(message);
        }
    }
}
