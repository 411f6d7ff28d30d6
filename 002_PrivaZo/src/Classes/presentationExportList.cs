/*
 * Row of a checkable presentation list: id, name and whether it is ticked.
 */
namespace PrivaZo.Classes
{
    public class presentationExportList
    {
        public int id { get; set; }
        public bool ischecked { get; set; }
        public string name { get; set; }
    }
}
