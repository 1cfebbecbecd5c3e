/*
 * Pushes catalog messages to one connected websocket client. Each connection subscribes to
 * SocketEventSource.CatalogMessageReceived when it opens and unsubscribes when it closes, sending
 * each string the event carries to its client unchanged.
 */
using Serilog;
using garlaria.engine;
using garlaria.engine.messaging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace garlaria.engine.web.catalog
{
    public class CatalogSocketServer : WebSocketBehavior
    {
        private static readonly ILogger logger = Serilog.Log.ForContext<CatalogSocketServer>();
        private SocketEventSource eventSource;

        public CatalogSocketServer()
        {
            logger.Information("Spinning up new CATALOG websocket server");
            eventSource = ServiceContainer.Instance.Resolve<SocketEventSource>();
        }

        protected override void OnOpen()
        {
            base.OnOpen();

            eventSource.CatalogMessageReceived += EventSource_MessageReceived;
        }

        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            // Unsubscribing stops the event source from holding on to a closed connection and
            // trying to send to it.
            eventSource.CatalogMessageReceived -= EventSource_MessageReceived;
        }

        private void EventSource_MessageReceived(object sender, string message)
        {
            this.Send(message);
        }
    }
}
