namespace Core.Notifications
{
    /// <summary>
    /// A notification that a widget shows a badge for: an item id at a location.
    /// </summary>
    public class Notification
    {
        public string id;
        public string location;

        public Notification(string id, string location)
        {
            this.id = id;
            this.location = location;
        }
    }
}
