/*
 * Declares the platform-specific services the engine resolves from its service container: folder
 * selection, process icon bytes and bitness, launch on startup, update checking and installing,
 * and version strings.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace garlaria.engine
{
    public interface INativeMethods
    {
        event EventHandler<EventArgs> Updating;
        
        event EventHandler<EventArgs> Restarting;
        
        string SelectFolder();

        byte[] GetImageFromProcess(Process process);

        bool Is64BitProcess(Process process);

        void SetLaunchOnStartup(bool launchOnStartup);
        
        Task<bool> IsUpdateAvailableAsync();

        Task<string> GetCurrentInstaller();

        void InstallUpdates();

        string GetVersion();

        string LoadFileVersion(string fileName);
    }
}
