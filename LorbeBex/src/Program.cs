using System;
using System.ServiceProcess;

namespace LorbeBex
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Blocks until the service stops; Windows then drives OnStart, OnStop and OnShutdown.
            ServiceBase.Run(new Service());
        }
    }
}
