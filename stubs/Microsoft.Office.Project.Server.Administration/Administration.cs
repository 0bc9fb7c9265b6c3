// Stand-in for Project Server 2010's administration assembly, which this machine lacks.
namespace Microsoft.Office.Project.Server
{
    /// <summary>
    /// Wraps a service channel of the contract type T.
    /// </summary>
    public class ChannelWrapper<T>
    {
        private T channel;

        public ChannelWrapper(T channel)
        {
            this.channel = channel;
        }

        public object Channel
        {
            get { return channel; }
        }
    }
}

namespace Microsoft.Office.Project.Server.Administration
{
    public class DiagnosticsService
    {
    }
}
