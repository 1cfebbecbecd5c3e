/*
 * Starts the client engine and keeps the process alive until Ctrl+C or SIGTERM arrives, then
 * cleans the engine up.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace garlaria.client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the default termination lets the main thread return from Wait and run
                // CleanUp before the process ends.
                e.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            }))
            {
                var engine = new ClientApplicationEngine();
                engine.Initialize();
                stop.Wait();
                engine.CleanUp();
            }
        }
    }
}
