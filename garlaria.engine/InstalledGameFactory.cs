/*
 * Builds the platform-specific InstalledGame for a catalog game and its install path, passing the
 * optional matched directory through unchanged. Windows and Linux both get WindowsInstalledGame,
 * macOS gets OSXInstalledGame, and any other OS throws InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;

using garlaria.engine.api.games;
using garlaria.engine.games;

namespace garlaria.engine
{
    public static class InstalledGameFactory
    {
        public static InstalledGame Create(Game game, string fullPath, string matchedDirectory = null)
        {
            InstalledGame result;
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                result = new WindowsInstalledGame(game, fullPath, matchedDirectory);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                result = new OSXInstalledGame(game, fullPath, matchedDirectory);
            }
            else
            {
                throw new InvalidOperationException("The current operating system is not supported");
            }

            return result;
        }
    }
}
