/*
 * Named folder owned by a teacher. Folders nest through parent_id, which, as a plain int, cannot
 * hold null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class teacher_folders
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        public int teacher_id { get; set; }  
        public int parent_id { get; set; }
        public string folder_name { get; set; }

        public teacher_folders()
        {

        }
    }
}
