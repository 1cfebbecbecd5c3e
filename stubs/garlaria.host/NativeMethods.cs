// Stand-in for the desktop shell's native methods: file and program versions are read for real,
// launch on start-up is an XDG autostart entry, there is no updater here, and the folder picker
// reads the folder from the console.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using garlaria.engine;

namespace garlaria.host
{
    public class NativeMethods : INativeMethods
    {
        private const byte Elf64 = 2;

        public event EventHandler<EventArgs> Updating;

        public event EventHandler<EventArgs> Restarting;

        public string SelectFolder()
        {
            Console.WriteLine("Select a folder: type its path and press Enter");
            return Console.ReadLine()?.Trim();
        }

        // No renderer of program icons on this machine
        public byte[] GetImageFromProcess(Process process)
        {
            return new byte[0];
        }

        public bool Is64BitProcess(Process process)
        {
            var header = new byte[5];
            using (var file = File.OpenRead(process.MainModule.FileName))
            {
                return file.Read(header, 0, header.Length) == header.Length && header[4] == Elf64;
            }
        }

        public void SetLaunchOnStartup(bool launchOnStartup)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart");
            var entry = Path.Combine(folder, "garlaria.desktop");
            if (!launchOnStartup)
            {
                File.Delete(entry);
                return;
            }

            var command = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? $"{Environment.ProcessPath} {Assembly.GetEntryAssembly().Location}" : Environment.ProcessPath;
            Directory.CreateDirectory(folder);
            File.WriteAllText(entry, $"[Desktop Entry]\nType=Application\nName=GarlaRia\nExec={command}\n");
        }

        public Task<bool> IsUpdateAvailableAsync()
        {
            return Task.FromResult(false);
        }

        public Task<string> GetCurrentInstaller()
        {
            return Task.FromResult<string>(null);
        }

        public void InstallUpdates()
        {
            Console.WriteLine("GarlaRia: there is no updater on this machine");
        }

        public string GetVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString();
        }

        public string LoadFileVersion(string fileName)
        {
            return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
        }
    }
}
