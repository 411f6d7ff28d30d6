/*
 * Entity for one media element in a chapter, with its type, sort position and status flags; its
 * versions hold the content. A new object starts queued for creation, while DBCache lists an
 * element only when that flag and the deactivated, hidden, deleted and queued-for-deletion flags
 * are all 0.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class media_elements
    {
        [Key, Column(Order = 0)]
        public string id { get; set; }
        public string barcode { get; set; }
        public string media_type_id { get; set; }
        public string chapter_id { get; set; }
        public int? is_deactivated { get; set; } = 0;
        public int? teacher_id { get; set; }
        public int sort { get; set; }
        public int is_hidden { get; set; } = 0;
        public int is_queued_for_creation { get; set; } = 1;
        public int is_queued_for_deletion { get; set; } = 0;
        public int is_deleted { get; set; } = 0;
        public string created_at { get; set; }
        public string updated_at { get; set; }

        [ForeignKey("chapter_id")]
        public chapter chapter{ get; set; }
        public ICollection<media_element_versions> media_element_versions { get; set; }

        public media_elements() { }
    }
}
