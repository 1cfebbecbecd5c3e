// Stand-in for the desktop shell's idle monitor: a registered process is idle while it used no
// processor time since the last check.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using garlaria.engine.monitors.idle;

namespace garlaria.host
{
    public class IdleMonitor : IIdleMonitor
    {
        private readonly ConcurrentDictionary<int, TimeSpan> processorTimes = new ConcurrentDictionary<int, TimeSpan>();

        public void RegisterProcess(int processId)
        {
            processorTimes[processId] = GetProcessorTime(processId) ?? TimeSpan.Zero;
        }

        public bool IsIdle(int processId)
        {
            var current = GetProcessorTime(processId);
            if (current == null)
            {
                return true;
            }

            var isIdle = processorTimes.TryGetValue(processId, out var last) && last == current.Value;
            processorTimes[processId] = current.Value;
            return isIdle;
        }

        public bool IsProcessMonitored(int processId)
        {
            return processorTimes.ContainsKey(processId);
        }

        public void RemoveProcess(int processId)
        {
            processorTimes.TryRemove(processId, out _);
        }

        private static TimeSpan? GetProcessorTime(int processId)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return process.TotalProcessorTime;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
