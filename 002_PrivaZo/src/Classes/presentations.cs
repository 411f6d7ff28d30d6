/*
 * Presentation entity owned by a teacher and tied to a module. New objects start temporary, with
 * both timestamps set to the local time of construction.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class presentations
    {
        public int id { get; set; }
        public int teacher_id { get; set; }
        public string name { get; set; }
        public string module_id { get; set; }
        public int is_temporary { get; set; } = 1;
        public DateTime created_at { get; set; } = DateTime.Now;
        public DateTime updated_at { get; set; } = DateTime.Now;

        public presentations()
        { 
            
        }
    }
}
