/*
 * Exposes the scanning engine over HTTP: a read of its current progress, and a start or stop
 * switch. The switch publishes StartScanEventArgs or StopScanEventArgs on the message bus rather
 * than calling the engine itself.
 */
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine.messaging;
using garlaria.engine.scanning;
using garlaria.engine.scanning.events;

namespace garlaria.engine.web.scanning
{
    public class ScanController : WebApiController
    {
        public IScanningEngine ScanningEngine { get; set; }

        public IMessageBus MessageBus { get; set; }

        public ScanController() 
        {
            MessageBus = ServiceContainer.Instance.Resolve<IMessageBus>();
            ScanningEngine = ServiceContainer.Instance.Resolve<IScanningEngine>();
        }

        [Route(HttpVerbs.Get, "/scan")]
        public ScanProgress GetScanStatus()
        {
            return ScanningEngine.Progress;
        }

        [Route(HttpVerbs.Put, "/scan/{shouldRun}")]
        public bool StartStopScanningEngine(bool shouldRun)
        {
            // True sends a start event and false a stop event. The method returns true either way,
            // even when no bus was resolved or the scan state did not change.
            if (shouldRun)
            {
                MessageBus?.SendMessage(new StartScanEventArgs());
            }
            else
            {
                MessageBus?.SendMessage(new StopScanEventArgs());
            }

            return true;
        }
    }
}
