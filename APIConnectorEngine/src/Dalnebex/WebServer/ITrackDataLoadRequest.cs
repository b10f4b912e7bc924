/*
 * Contract for queueing provider and table load requests for logging, then flushing what is still
 * queued.
 */
namespace APIConnectorEngine.Dalnebex.WebServer
{
    public interface ITrackDataLoadRequest
    {
        void QueueRequestForLogging(string provider, string table, string additionalParam = null);
        void FlushRemaining();
    }
}
