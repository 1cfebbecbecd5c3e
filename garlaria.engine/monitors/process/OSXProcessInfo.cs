/*
 * Extends ProcessInfo with macOS details worked out once in the constructor: the Windows path and
 * command taken from a Wine process's arguments, and the enclosing .app bundle of the executable.
 */
using System;
using garlaria.engine.files;

namespace garlaria.engine.monitors.process
{
    public class OSXProcessInfo : ProcessInfo
    {
        #region Constructor

        public OSXProcessInfo(int processId, string fullName, DateTime startDate, long memoryUsage = 0, string args = null)
            : base(processId, fullName, startDate, memoryUsage, args)
        {
            if (!string.IsNullOrEmpty(args))
            {
                EmulatedPath    = FileTools.GetPath(args).Replace(@"\", "/");
                EmulatedCommand = System.IO.Path.Combine(EmulatedPath, FileTools.GetFileName(args));
            }

            int bundleIndex = fullName.IndexOf(".app/");
            // Keeps the text through ".app": "/Applications/Foo.app/Contents/MacOS/Foo" gives
            // "/Applications/Foo.app", and a path without ".app/" gives null.
            Bundle = bundleIndex >= 0 ? fullName.Substring(0, bundleIndex + 4) : null;
        }

        #endregion

        public string EmulatedPath { get; private set; }
        
        public string EmulatedCommand { get; private set; }
        
        public string Bundle { get; private set; }
    }
}
