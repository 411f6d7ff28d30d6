/*
 * Pairs a media type id with the type name DBCache writes.
 */
namespace PrivaZo.Classes
{
    public class media_types
    {
        public string id { get; set; }
        public string type { get; set; }
        public media_types() { }
    }
}
