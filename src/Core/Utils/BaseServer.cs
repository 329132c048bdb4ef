namespace Core.Utils
{
    /// <summary>
    /// Base of the server wrappers. Requests made through one wrapper share a request group: the
    /// requesting component's instance id, or an id of this wrapper's own when it has none.
    /// </summary>
    public class BaseServer
    {
        private static int s_serverCount = 0;

        private readonly string m_requestGroup;

        protected BaseServer(RequestBaseBehaviour requester)
        {
            m_requestGroup = requester != null ? requester.GetInstanceID().ToString() : "server_" + (++s_serverCount);
        }

        protected string GetRequestGroup()
        {
            return m_requestGroup;
        }
    }
}
