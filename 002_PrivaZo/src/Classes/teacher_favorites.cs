/*
 * Marks a media element as a teacher's favorite. The id pair is the key, so a favorite exists
 * once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class teacher_favorites
    {
        [Key,Column(Order = 0)]
        public int teacher_id { get; set; }
        [Key, Column(Order = 1)]
        public String media_element_id { get; set; }

        public teacher_favorites()
        { 
        
        }
    }
}
