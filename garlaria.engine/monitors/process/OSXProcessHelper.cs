/*
 * Lists running macOS processes by running ps and parsing its text output, and decides which of
 * them belong to installed games. GetProcesses turns each parsed ps line into an OSXProcessInfo.
 * For processes that look like Wine launches, it runs ps a second time for that pid to read the
 * full argument line. IsProcessRunningGame then matches those objects against OSXInstalledGame
 * entries, trying the emulated Windows command first, then the .app bundle, then the executable's
 * full path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;
using garlaria.engine.files;
using garlaria.engine.games;
using garlaria.engine.sessions;

namespace garlaria.engine.monitors.process
{
    public class OSXProcessHelper : IProcessHelper
    {
        #region Private Variables

        private const string WindowsPathSeparator = @"\";

        private static readonly ILogger logger = Log.ForContext<OSXProcessHelper>();
        
        /// <summary>
        /// Captures the ps columns in order: pid, rss and vsz, then the lstart start time as
        /// weekday, month, day, time and year, and finally the command path as the rest of the
        /// line.
        /// </summary>
        private static readonly Regex regex = new Regex(@"(\d*\s*)(\d*\s*)(\d*\s*)(\w{3}\s\w{3}\s*\d{1,2}\s*\d{1,2}:\d{1,2}:\d{1,2}\s*\d{4})(...*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches the lstart text once its double spaces are collapsed to one; d and H accept one
        /// or two digits.
        /// </summary>
        private const string DATETIME_FORMAT = "ddd MMM d H:mm:ss yyyy";
        
        #endregion

        #region Public Methods

        public IEnumerable<ProcessInfo> GetProcesses()
        {
            var processes           = GetProcessesInternal();
            var processInfoObjects  = new List<ProcessInfo>();
            foreach (var process in processes)
            {
                if (process.Length < 5) continue;
                var     pid       = process.Groups[1].Value;
                string  fullPath  = process.Groups[5].Value?.Trim();
                var     rss       = process.Groups[2].Value;
                // A failed parse leaves startDateTime at DateTime.MinValue, and the process is
                // still kept.
                DateTime.TryParseExact(process.Groups[4].Value?.Replace("  ", " ").Trim(), DATETIME_FORMAT, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out var startDateTime);
                
                int processId;
                // Lines whose pid column is not an integer are dropped.
                if (!int.TryParse(pid, out processId))
                {
                    continue;
                }
                
                // Only paths ending in wine64-preloader, or under /var/folders/ with winetemp- in
                // them, get the extra ps call; all others keep null args and so have no emulated
                // command.
                var  args     = fullPath.EndsWith(@"/wine64-preloader") || (fullPath.StartsWith("/var/folders/") && fullPath.LastIndexOf("winetemp-") >= 0) ? GetArgs(processId, fullPath) : null;

                // A Win32Exception while building the object drops just that process; rss is
                // parsed as a long from the ps column, which ps reports in kilobytes.
                try
                {
                    processInfoObjects.Add(new OSXProcessInfo(processId, fullPath, startDateTime.ToUniversalTime(), long.Parse(rss), args));
                }
                catch (Win32Exception) {}
                
            }
            
            return processInfoObjects;
        }

        public bool IsGameProcessStillRunning(PlaySession session, IEnumerable<ProcessInfo> processes)
        {
            // Matches on pid alone, so any listed process with the session's pid counts as
            // running.
            return processes.Any(p => p.ProcessId == session.ProcessId);
        }

        public RunningGameProcess IsProcessRunningGame(ProcessInfo process, IEnumerable<InstalledGame> games)
        {
	        var osxGames = games.OfType<OSXInstalledGame>();
            // The cast throws InvalidCastException unless the process was built as an
            // OSXProcessInfo.
            OSXProcessInfo osxProcess = (OSXProcessInfo)process;
            OSXInstalledGame matchedGame;
            
            //check to see if there's a running emulated process
            if (!string.IsNullOrWhiteSpace(osxProcess.EmulatedCommand))
            {
	            // First try: a catalog Wine executable whose text ends with the emulated command,
	            // ignoring case.
	            matchedGame = osxGames.FirstOrDefault(game => game.WineExecutables.Any(executable => executable.EndsWith(osxProcess.EmulatedCommand, StringComparison.InvariantCultureIgnoreCase)));
	            if (matchedGame != null)
	            {
		            logger.Verbose($"{process.ProcessId}: {matchedGame.Name} emulated from {osxProcess.EmulatedCommand}");
		            return new RunningGameProcess() {Game = matchedGame, Process = process};   
	            }
	            
                // Second try is exact, case-insensitive equality with a matched file. When an
                // emulated command exists, the method ends here either way, without checking the
                // bundle or the full path.
                matchedGame = osxGames.FirstOrDefault(game => game.MatchedFiles.Any(fileName => osxProcess.EmulatedCommand.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)));
                if (matchedGame != null)
                {
	                logger.Verbose($"{process.ProcessId}: {matchedGame.Name} emulated from local path {osxProcess.EmulatedPath}");
                }
                //if we have found a match on the emulated command, return a match
                if (matchedGame == null) return null;
                return new RunningGameProcess() {Game = matchedGame, Process = process};
            }

            //if no emulation was found, check to see if there's a native bundle active
            if (osxProcess.Bundle != null)
            {
	            // The bundle path, ending in .app, must equal a matched file entry exactly,
	            // ignoring case.
	            matchedGame = osxGames.FirstOrDefault(game => game.MatchedFiles.Any(bundle => osxProcess.Bundle.Equals(bundle, StringComparison.InvariantCultureIgnoreCase)));
	            if (matchedGame != null)
	            {
		            logger.Verbose($"{process.ProcessId}: {matchedGame.Name} bundle running in {osxProcess.Bundle}");
		            return new RunningGameProcess() {Game = matchedGame, Process = process};   
	            }
            }
            
            //if we haven't found a match yet, go back to the original validation that we're running the direct path
            matchedGame = osxGames.FirstOrDefault(game => game.MatchedFiles.Any(fileName => osxProcess.FullName.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)));
            // Last resort compares the full executable path with the matched files; no match there
            // returns null.
            if (matchedGame != null)
            {
	            logger.Verbose($"{process.ProcessId}: {matchedGame.Name} bundle running process {osxProcess.FullName}");
	            return new RunningGameProcess() {Game = matchedGame, Process = process};   
            }
            
            return null;
        }
        
        #endregion
        
        #region Private Methods

        /// <summary>
        /// Runs ps once for every process with -e and the columns the regex expects. The first
        /// output line is the header and is skipped, and lines the regex does not match stay in the
        /// list as failed matches.
        /// </summary>
        private IEnumerable<Match> GetProcessesInternal()
        {
            using Process p = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "ps",
                    Arguments = "-e -o pid,rss,vsz,lstart,comm",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };

            p.Start();

            // Output is read to the end before WaitForExit so a full output pipe cannot stall ps.
            var output = p.StandardOutput.ReadToEnd();
            var lines = output.Split('\n').Skip(1).Select(x => regex.Match(x)).ToList();
            p.WaitForExit();

            return lines;
        }

        /// <summary>
        /// Returns one process's argument line with the command path removed and '/' turned into
        /// '\'. It returns null when ps does not print exactly one data line, and an empty string
        /// if running ps throws.
        /// </summary>
        private string GetArgs(int pid, string command)
        {
	        try
	        {
		          using Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "ps",
                        Arguments = string.Format("axwwo args {0}", pid),
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };

                p.Start();

                var output = p.StandardOutput.ReadToEnd().Split('\n').ToList();
                p.WaitForExit();

                string result;
                
                // The three entries are the header, the process line and the empty string after
                // the final newline; any other count, such as header only for a process that has
                // exited, gives null.
                if (output.Count() == 3)
                {
                    // For command "/opt/w/wine64-preloader" and line "/opt/w/wine64-preloader
                    // C:/Games/a.exe", the removal leaves " C:/Games/a.exe", which becomes
                    // "C:\Games\a.exe".
                    result = output[1].Replace(command, "").Replace(Path.DirectorySeparatorChar.ToString(),WindowsPathSeparator).Trim();
                }
                else
                {
                    result = null;
                }
                
                return result;
	        }
	        catch (Exception ex)
	        {
		        logger.Error(ex, "Unable to read the arguments of process {Pid}", pid);
		        return string.Empty;
	        }
        }

        #endregion
    }
}
