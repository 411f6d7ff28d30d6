/*
 * Module entity holding an id, a caption and an image name that DBCache turns into an icon path,
 * plus the chapters that point to it through module_id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class module
    {
        public string id { get; set; }
        public string image { get; set; }
        public string caption { get; set; }
        public System.Collections.Generic.ICollection<chapter> chapters { get; set; }

        //Konstruktor
        public module(string id, string caption, string image) 
        {
            this.id = id;
            this.caption = caption;
            this.image = image;
        }
    }
}
