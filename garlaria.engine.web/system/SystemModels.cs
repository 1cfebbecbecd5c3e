/*
 * Models that describe drives and running processes for the system endpoints, serialized through
 * Swan's JSON attributes. DriveModel copies a drive's name, label and byte counts from DriveInfo.
 * ProcessModel builds its display fields from a ProcessInfo. On macOS it takes one of three paths:
 * an emulated command, a process inside a .app, or another bundle. Everywhere else it sets the
 * executable and a short path made of the last two segments.
 */
using System.IO;
using garlaria.engine.files;
using garlaria.engine.monitors.process;
using Swan.Formatters;

namespace garlaria.engine.web.system
{
    public class DriveModel
    {
        public DriveModel()
        {
        }

        public DriveModel(DriveInfo info)
        {
            Name = info.Name;
            Label = info.VolumeLabel;
            // Size and Free are byte counts. Free is the space available to the current user.
            Size = info.TotalSize;
            Free = info.AvailableFreeSpace;
        }

        [JsonPropertyAttribute("name", false)]
        public string Name { get; set; }

        [JsonPropertyAttribute("label", false)]
        public string Label { get; set; }

        [JsonPropertyAttribute("size", false)]
        public long Size { get; set; }

        [JsonPropertyAttribute("free", false)]
        public long Free { get; set; }
    }

    public class ProcessModel
    {
        public ProcessModel(ProcessInfo processInfo)
        {
            Pid = processInfo.ProcessId;
            Memory = processInfo.Memory;
            Path = processInfo.Path;

            Name = processInfo.FileName;

            // macOS processes return early from one of these branches, so Executable stays unset
            // unless the process is emulated.
            if (processInfo is OSXProcessInfo info)
            {
                // An emulated command takes priority over the bundle. Its file name becomes both
                // Name and Executable, and the emulated path replaces Path.
                if (info.EmulatedCommand != null)
                {
                    var name = FileTools.GetFileName(info.EmulatedCommand);

                    Name = name;
                    Path = info.EmulatedPath;
                    Executable = name;

                    IsEmulated = true;

                    return;
                }

                // For a path inside a .app, ExtendedPath starts at the .app folder. For example,
                // /Applications/Game.app/Contents/MacOS/game gives Game.app/Contents/MacOS/game.
                // Bundle keeps only the text after its last separator, and Name takes that value.
                int appIndex = processInfo.FullName.IndexOf(".app/");

                if (appIndex >= 0)
                {
                    var separatorIndex = processInfo.FullName.LastIndexOf(System.IO.Path.DirectorySeparatorChar, appIndex);

                    ExtendedPath = processInfo.FullName.Substring(separatorIndex >= 0 ? separatorIndex + 1 : 0);
                    Bundle = info.Bundle.Substring(info.Bundle.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    Name = Bundle;

                    return;
                }

                // Outside a .app, the full bundle value is kept and Name stays the file name.
                Bundle = info.Bundle;

                return;
            }

            Executable = processInfo.FileName;

            // ExtendedPath keeps the last two segments. C:\Games\Foo\foo.exe gives Foo\foo.exe,
            // while C:\foo.exe has no earlier separator and gives foo.exe. With no separator at
            // all, ExtendedPath stays null.
            int lastIndex = processInfo.FullName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

            if (lastIndex >= 0)
            {
                // A lastIndex of 0 means the only separator is the leading one, so there is
                // nothing earlier to search.
                int appIndex = lastIndex > 0 ? processInfo.FullName.LastIndexOf(System.IO.Path.DirectorySeparatorChar, lastIndex - 1) : -1;

                ExtendedPath = processInfo.FullName.Substring(appIndex >= 0 ? appIndex + 1 : lastIndex + 1);
            }
        }

        [JsonPropertyAttribute("pid", false)]
        public int Pid { get; set; }

        [JsonPropertyAttribute("name", false)]
        public string Name { get; set; }

        [JsonPropertyAttribute("memory", false)]
        public long Memory { get; set; }

        [JsonPropertyAttribute("path", false)]
        public string Path { get; set; }

        [JsonPropertyAttribute("isEmulated", false)]
        public bool IsEmulated { get; set; }

        [JsonPropertyAttribute("bundle", false)]
        public string Bundle { get; set; }

        [JsonPropertyAttribute("executable", false)]
        public string Executable { get; set; }

        [JsonPropertyAttribute("extendedPath", false)]
        public string ExtendedPath { get; set; }
    }
}
