/*
 * Lists running processes and matches them against installed games by full executable path,
 * compared without regard to case. GetProcesses takes a snapshot of ProcessInfo records.
 * IsProcessRunningGame pairs one record with the first installed game that has the same path, or
 * gives null. IsGameProcessStillRunning checks a later snapshot for the session's process id
 * together with its game's path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using garlaria.engine.games;
using garlaria.engine.sessions;

namespace garlaria.engine.monitors.process
{
    public class WindowsProcessHelper : IProcessHelper
    {
        public IEnumerable<ProcessInfo> GetProcesses()
        {
            var processes = new List<ProcessInfo>();
            foreach (var process in Process.GetProcesses())
            {
                // Each Process holds an operating-system handle, so every process in the snapshot
                // is disposed, including those that are skipped.
                using (process)
                {
                    try
                    {
                        // Processes with no main-module path are left out, so the list holds only
                        // processes that can be matched to a game by path.
                        var fileName = process.MainModule?.FileName;
                        if (fileName != null)
                        {
                            // StartTime is given in local time and is converted to UTC before it
                            // is stored.
                            processes.Add(new ProcessInfo(process.Id, fileName, process.StartTime.ToUniversalTime(), process.WorkingSet64));
                        }
                    }
                    catch (Exception)
                    {
                        // a process that has exited, or that this user may not read
                    }
                }
            }
            return processes;
        }

        public RunningGameProcess IsProcessRunningGame(ProcessInfo process, IEnumerable<InstalledGame> games)
        {
            var game = games.FirstOrDefault(g => g.FullName.Equals(process.FullName, StringComparison.InvariantCultureIgnoreCase));
            return game == null ? null : new RunningGameProcess { Game = game, Process = process };
        }

        public bool IsGameProcessStillRunning(PlaySession session, IEnumerable<ProcessInfo> processes)
        {
            // Requiring the game's path as well as the id means another program that later gets
            // the same process id does not count as the game still running.
            return processes.Any(p => p.ProcessId == session.ProcessId && p.FullName.Equals(session.Game.FullName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
