/*
 * Tracks registered processes by id and reports whether each is idle until it is removed.
 */
namespace garlaria.engine.monitors.idle
{
    public interface IIdleMonitor
    {
        void RegisterProcess(int processId);
        
        bool IsIdle(int processId);

        bool IsProcessMonitored(int processId);

        void RemoveProcess(int processId);
    }
}
