/*
 * Describes a running macOS process. The constructor takes the enclosing .app bundle name and
 * bundle path from the process's full path. The description is read on demand by running the mdls
 * tool against that bundle path. Load64BitFlag returns true and LoadImage returns an empty string,
 * so the base class caches true and an empty image.
 */
using System;
using System.Linq;
using garlaria.engine.monitors.process;

namespace garlaria.engine.applications
{
    public class OsxRunningApplication : RunningApplication
    {
        private string appFilePath = string.Empty;
        
        public OsxRunningApplication(ProcessInfo process) : base(process)
        {
            this.OsxProcess = this.Process.FileName;
            // Picks the first path segment ending in .app:
            // /Applications/Foo.app/Contents/MacOS/foo gives Foo.app, and a path with no such
            // segment gives an empty string.
            this.OsxAppName = GetAppFileName(process.FullName);
            this.appFilePath = GetAppFilePath(this.Process.FullName);
        }

        public override bool Load64BitFlag()
        {
            return true;
        }

        public override string LoadDescription()
        {
            return GetMdlsDescription(appFilePath);
        }

        public override string LoadImage()
        {
            return string.Empty;
        }

        private string GetAppFileName(string fullName)
        {
            return fullName.Split(System.IO.Path.DirectorySeparatorChar)
                .FirstOrDefault(x => x.EndsWith(".app", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        }

        private string GetAppFilePath(string fileName)
        {
            var appIndex = fileName.IndexOf(".app", StringComparison.InvariantCultureIgnoreCase);
            if (appIndex < 0)
            {
                return string.Empty;
            }
            
            // Cuts just after the first .app, adding its 4 characters, so
            // /Applications/Foo.app/Contents/MacOS/foo becomes /Applications/Foo.app.
            return fileName.Substring(0, appIndex + 4);
        }
        
        private string GetMdlsDescription(string application)
        {
            // Escapes embedded double quotes so the bundle path stays a single quoted argument to
            // mdls.
            var escapedApplication = application.Replace("\"", "\\\"");
            using var process = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "mdls",
                    Arguments = $"\"{escapedApplication}\" -name kMDItemDisplayName",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            };

            process.Start();
            // All output is read before waiting, so the wait returns once mdls exits.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return string.Empty;
            }            
            
            // Takes the first non-blank line and splits it once at '=', so kMDItemDisplayName =
            // "Foo" yields the attribute name and the quoted value.
            var data = output
                .Split('\n')
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault();

            if (data == null)
            {
                return string.Empty;
            }
            
            // Trims the value and removes its quotes, so "Foo" becomes Foo.
            return data[1].Trim().Replace("\"", "");
        }
    }
}
