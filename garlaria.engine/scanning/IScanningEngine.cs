/*
 * Runs game scans on demand, at startup or on a repeating interval, and exposes progress and a
 * stop.
 */
using System.Threading.Tasks;

namespace garlaria.engine.scanning
{
    public interface IScanningEngine
    {
        ScanProgress Progress { get; }
        
        void Stop();

        Task Scan();
        
        void PerformStartupScan();

        void DisableAutoScanning();

        void EnableAutoScanning(int autoScanningInterval);
    }
}
