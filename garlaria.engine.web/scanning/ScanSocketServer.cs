/*
 * Pushes scan messages to one websocket client for each connection. When a client opens, this
 * instance subscribes to ScanMessageReceived on the SocketEventSource resolved from the container,
 * and it relays each string message to that client unchanged. On close it unsubscribes, so the
 * closed connection is no longer sent anything.
 */
using Serilog;
using garlaria.engine;
using garlaria.engine.messaging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace garlaria.engine.web.scanning
{
    public class ScanSocketServer : WebSocketBehavior
    {
        private static readonly ILogger logger = Serilog.Log.ForContext<ScanSocketServer>();
        private SocketEventSource eventSource;

        public ScanSocketServer()
        {
            logger.Information("Spinning up new SCANNER websocket server");
            eventSource = ServiceContainer.Instance.Resolve<SocketEventSource>();
        }

        protected override void OnOpen()
        {
            base.OnOpen();

            eventSource.ScanMessageReceived += EventSource_MessageReceived;
        }

        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            eventSource.ScanMessageReceived -= EventSource_MessageReceived;
        }

        private void EventSource_MessageReceived(object sender, string message)
        {
            this.Send(message);
        }
    }
}
