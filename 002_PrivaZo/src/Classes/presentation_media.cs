/*
 * Places a media element in a presentation at a sort position. The id pair is the composite key,
 * so an element appears once per presentation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class presentation_media
    {
        [Key,Column(Order = 0)]
        public int presentation_id { get; set; }
        [Key, Column(Order = 1)]
        public String media_element_id { get; set; }
        public int sort { get; set; }
        public presentation_media() { }
    }
}
