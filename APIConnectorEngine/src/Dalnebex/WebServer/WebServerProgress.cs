/*
 * Progress sink for web-server runs that ignores all progress and finish calls and reports
 * cancellation only from its internal Cancelled flag.
 */
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorEngine.Dalnebex.WebServer
{
    internal class WebServerProgress : IProgress
    {
        internal bool Cancelled;

        #region Implementation of IProgress

        void IProgress.Set(int max, int current, string msg)
        {
        }

        void IProgress.Finish()
        {
        }

        bool IProgress.Cancelled => Cancelled;

        #endregion
    }
}
