/*
 * One breadcrumb step: a folder's id and its display name.
 */
namespace PrivaZo.Classes
{
    public class BreadCrumbItem
    {
        public string id;
        public string foldername;
    }
}
