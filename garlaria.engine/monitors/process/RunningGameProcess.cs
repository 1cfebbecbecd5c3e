/*
 * Pairs an installed game with the process found to be running it.
 */
using garlaria.engine.games;

namespace garlaria.engine.monitors.process
{
    public class RunningGameProcess
    {
        public InstalledGame Game { get; set; }
        public ProcessInfo Process { get; set; }
    }
}
