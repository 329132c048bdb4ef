// Stand-in for the Kanga SDK's search criteria: the document type a query asks for.
using System;

namespace KangaRequests
{
    public class CacheSearchCriteria
    {
        // Matched against the stored documents by the type's Name (e.g. "Product").
        public Type type;
        public bool includeInServerResponse = true;
    }
}
