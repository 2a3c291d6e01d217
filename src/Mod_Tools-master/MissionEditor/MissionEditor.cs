/*
 * A small mission model: a mission holds a list of markers, and each marker names an entity
 * template and carries untyped property objects. Attachment properties map string keys to a
 * template and a count.
 */
using System.Collections.Generic;
using System.Linq;

namespace MissionEditor
{
    public class Mission
    {
        public MarkerManager MarkerManager { get; } = new MarkerManager();
    }

    public class MarkerManager
    {
        public List<Marker> Markers { get; } = new List<Marker>();
    }

    public class Marker
    {
        public EntityTemplate EntityTemplate { get; set; }
        public List<object> Properties { get; } = new List<object>();

        /// <summary>
        /// Scans the properties in list order and returns the first one of type T; if none matches
        /// it returns default(T), which is null for classes.
        /// </summary>
        public T GetProperties<T>()
        {
            return Properties.OfType<T>().FirstOrDefault();
        }
    }

    public class EntityTemplate
    {
        public Name Name { get; set; }
    }

    public class Name
    {
        public string Text { get; set; }
    }

    public class AttachmentsProperties
    {
        public Dictionary<string, AttachmentData> Attachments { get; } = new Dictionary<string, AttachmentData>();
    }

    public class AttachmentData
    {
        public EntityTemplate et;
        public int count;
    }
}
