/*
 * Reads the running process's id through a short-lived Process object.
 */
using System.Diagnostics;

namespace APIConnectorWeb.MiscHelpers.ProcessHelper
{
    public static class ProcessHelper
    {
        public static int CurrentProcessId
        {
            get
            {
                // Process holds an OS handle, so the using block releases it once the id is read.
                using (var process = Process.GetCurrentProcess())
                {
                    return process.Id;
                }
            }
        }
    }
}
