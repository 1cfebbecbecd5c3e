/*
 * Holds process-wide client settings: a static constructor fills the server addresses, local port
 * and update location once, on first use of the type, and LocalFolder supplies a per-user data
 * directory on demand.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using Serilog;

namespace garlaria.engine.config
{
    public static class Configuration
    {
        /// <summary>
        /// Captures whatever Log.Logger is when the type first initializes, so later reassignments
        /// of Log.Logger are not seen here.
        /// </summary>
        private static readonly ILogger logger = Log.Logger;

        public static string ApiServer { get; set; }
        public static string WebServer { get; set; }
        public static int LocalPort { get; set; }
        public static string UpdateUrl { get; set; }

        public static string S3Bucket
        {
            get
            {
                return "garlaria-production";
            }
        }

        static Configuration()
        {
            // App settings override the defaults only when both keys are present; if either is
            // missing, both servers and the port fall back together.
            if (
                ConfigurationManager.AppSettings["web_server"] != null &&
                ConfigurationManager.AppSettings["api_server"] != null
            )
            {
                WebServer = ConfigurationManager.AppSettings["web_server"];
                ApiServer = ConfigurationManager.AppSettings["api_server"];
                LocalPort = 41337;
            } else
            {
                WebServer = "https://garlaria.example";
                ApiServer = "https://api.garlaria.example";
                LocalPort = 45000;
            }

            // An exception thrown here surfaces as TypeInitializationException and leaves the
            // whole class unusable for the rest of the process.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                UpdateUrl = "https://garlaria-production.s3.amazonaws.com/client/windows";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                UpdateUrl = "https://garlaria-production.s3.amazonaws.com/client/mac";
            }
            else
            {
                throw new Exception("This operation system is not supported");
            }

            logger.Information("Connecting to garlaria server at " + ApiServer);
        }

        public static string LocalFolder
        {
            get 
            {
                var path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "garlaria"
                );
                // Checked on every read, so a deleted folder is recreated on the next access.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        
    }
}
