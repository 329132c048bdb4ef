// Stand-in for the Kanga SDK's request options: the requester's group and how old a cached answer may be.
namespace KangaRequests
{
    public class BaseOptions
    {
        public string requestGroupId;
        // Milliseconds; 0 asks for no cached answer.
        public int cacheTimeOut;
    }
}
