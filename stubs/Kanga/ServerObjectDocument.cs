// Stand-in for the Kanga SDK's stored document: a server object with its id and last update time.
using System;

namespace Kanga
{
    [Serializable]
    public class ServerObjectDocument : ServerObjectBase
    {
        public string objectID;
        public long updatedAt;

        // Newer when updated later than the other document; any document is newer than a non-document.
        public override bool IsNewer(ServerObjectBase other)
        {
            ServerObjectDocument document = other as ServerObjectDocument;
            return document == null || this.updatedAt > document.updatedAt;
        }

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("objectID", () => this.objectID, false);
            AddMapping<long>("updatedAt", () => this.updatedAt, false);
        }
        #endregion
    }
}
