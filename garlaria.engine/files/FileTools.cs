using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace garlaria.engine.files
{
    /// <summary>
    /// Splits a command line into the program's folder and file name.
    /// </summary>
    public static class FileTools
    {
        private static readonly char[] Separators = { '\\', '/' };

        // The folder of the program that a command line such as "C:\Games\Game.exe -windowed" runs
        public static string GetPath(string commandLine)
        {
            var program = GetProgram(commandLine);
            var index = program.LastIndexOfAny(Separators);
            // With no separator the folder is empty. For example, "game.exe -w" gives "".
            return index >= 0 ? program.Substring(0, index) : string.Empty;
        }

        public static string GetFileName(string commandLine)
        {
            var program = GetProgram(commandLine);
            // With no separator, LastIndexOfAny gives -1 and the whole program is returned. For
            // example, "C:\Games\Game.exe -windowed" gives "Game.exe".
            return program.Substring(program.LastIndexOfAny(Separators) + 1);
        }

        private static string GetProgram(string commandLine)
        {
            var line = commandLine.Trim();
            // A quoted program runs up to the closing quote. For example, "\"C:\Program
            // Files\G\g.exe\" -x" gives "C:\Program Files\G\g.exe". With no closing quote, the
            // rest of the line is taken.
            if (line.StartsWith("\""))
            {
                var end = line.IndexOf('"', 1);
                return end > 0 ? line.Substring(1, end - 1) : line.Substring(1);
            }

            // Cutting after the first ".exe" keeps paths with spaces whole, so "C:\Program
            // Files\G\g.exe -w" gives "C:\Program Files\G\g.exe".
            var exe = line.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exe >= 0)
            {
                return line.Substring(0, exe + 4);
            }

            var space = line.IndexOf(' ');
            return space >= 0 ? line.Substring(0, space) : line;
        }
    }

    // A recursive file search that passes over the folders it may not read and the paths to ignore
    public class ProtectedFileSystemEnumerable : IEnumerable<FileInfo>
    {
        private readonly DirectoryInfo directory;
        private readonly string pattern;
        private readonly SearchOption option;
        private readonly List<string> pathsToIgnore;

        public ProtectedFileSystemEnumerable(DirectoryInfo directory, string pattern, SearchOption option, List<string> pathsToIgnore)
        {
            this.directory = directory;
            this.pattern = pattern;
            this.option = option;
            // The ignored paths are normalized once here, so each folder test needs only its own
            // Normalize.
            this.pathsToIgnore = pathsToIgnore.Select(Normalize).ToList();
        }

        public IEnumerator<FileInfo> GetEnumerator()
        {
            // A stack gives a depth-first walk. A folder's files are returned before any of its
            // subfolders are visited.
            var folders = new Stack<DirectoryInfo>();
            folders.Push(directory);
            while (folders.Count > 0)
            {
                var folder = folders.Pop();
                // This is a suffix match, so "bin" also skips ".../xbin". A skipped folder's
                // subfolders are never pushed.
                if (pathsToIgnore.Any(p => Normalize(folder.FullName).EndsWith(p, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                FileInfo[] files;
                DirectoryInfo[] children;
                try
                {
                    // Files and subfolders are read before any yield, since C# allows no yield
                    // inside a try with a catch. An unreadable folder is skipped along with its
                    // whole subtree.
                    files = folder.GetFiles(pattern);
                    children = option == SearchOption.AllDirectories ? folder.GetDirectories() : new DirectoryInfo[0];
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    continue;
                }

                foreach (var file in files)
                {
                    yield return file;
                }
                foreach (var child in children)
                {
                    folders.Push(child);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// For example, "C:\Games\" gives "C:/Games".
        /// </summary>
        private static string Normalize(string path) => path.Replace('\\', '/').TrimEnd('/');
    }
}
