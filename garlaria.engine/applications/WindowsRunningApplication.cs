/*
 * Describes a running Windows process and looks the live process up by its id on every load. The
 * constructor forces the bitness check so it can store the file name in the 32-bit or 64-bit
 * executable property. The description falls back from the file's version description to the
 * process name and then to the main window title. The image is the native icon bytes returned as a
 * PNG data URI.
 */
using System;
using System.Diagnostics;
using garlaria.engine.messaging;
using garlaria.engine.monitors.process;

namespace garlaria.engine.applications
{
    public class WindowsRunningApplication : RunningApplication
    {
        /// <summary>
        /// Shared by all instances and resolved when the type is first initialized.
        /// </summary>
        private static INativeMethods nativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();
        
        public WindowsRunningApplication(ProcessInfo process) : base(process)
        {
            // Reading Is64Bit here runs Load64BitFlag right away, so looking up a process that has
            // already exited throws from the constructor.
            if (this.Is64Bit)
            {
                this.Windows64BitExecutable = this.Process.FileName;
            }
            else
            {
                this.Windows32BitExecutable = this.Process.FileName;
            }
        }
        
        public override bool Load64BitFlag()
        {
            using var proc = System.Diagnostics.Process.GetProcessById(this.Process.ProcessId);
            return nativeMethods.Is64BitProcess(proc);
        }

        public override string LoadDescription()
        {
            using var proc = System.Diagnostics.Process.GetProcessById(this.Process.ProcessId);
            var desc = string.Empty;
            try 
            { 
                // Reading MainModule can fail for protected or exited processes; the failure is
                // swallowed and the fallbacks below apply.
                desc = FileVersionInfo.GetVersionInfo(proc.MainModule.FileName).FileDescription;
            }
            catch
            {
                // ignored
            }

            if (string.IsNullOrWhiteSpace(desc))
            {
                desc = proc.ProcessName;
            }

            if (string.IsNullOrWhiteSpace(desc))
            {
                try
                {
                    desc = proc.MainWindowTitle;
                }
                catch
                {
                    // ignored
                }
            }
            return desc;
        }

        public override string LoadImage()
        {
            using var proc = System.Diagnostics.Process.GetProcessById(this.Process.ProcessId);
            var iconData = nativeMethods.GetImageFromProcess(proc);
            var b64 = Convert.ToBase64String(iconData);
            // The data URI prefix lets the string be used directly as an image source.
            return $"data:image/png;base64,{b64}";
        }
    }
}
