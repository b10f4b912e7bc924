using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces.Dummy_Implementations
{
    /// <summary>
    /// Shows nothing and is never cancelled.
    /// </summary>
    public class DummyProgress : IProgress
    {
        public void Set(int max, int current, string msg) { }
        public void Finish() { }
        public bool Cancelled => false;
    }
}
