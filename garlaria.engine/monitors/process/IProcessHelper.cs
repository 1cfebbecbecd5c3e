/*
 * Lists running processes, matches a process against installed games, and checks whether a
 * session's game process appears in a given process list.
 */
using System.Collections.Generic;
using garlaria.engine.games;
using garlaria.engine.sessions;

namespace garlaria.engine.monitors.process
{
    public interface IProcessHelper
    {
        IEnumerable<ProcessInfo> GetProcesses();
        
        RunningGameProcess IsProcessRunningGame(ProcessInfo process, IEnumerable<InstalledGame> games);
        
        bool IsGameProcessStillRunning(PlaySession session, IEnumerable<ProcessInfo> processes);
    }
}
