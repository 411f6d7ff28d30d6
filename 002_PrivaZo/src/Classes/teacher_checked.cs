/*
 * Per-teacher checked state of a media element. Teacher and element ids form the composite key, so
 * each pair has one row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class teacher_checked
    {
        [Key, Column(Order = 0)]
        public int teacher_id { get; set; }
        [Key, Column(Order = 1)]
        public String media_element_id { get; set; }
        public int is_checked { get; set; }

        public teacher_checked()
        {

        }
    }
}
