/*
 * Entity for one version of a media element, numbered by major and minor. DBCache treats the
 * highest minor within the highest major as the current version. related_primary_id ties a version
 * to a primary element; when it is null or empty, the element stands on its own. Only German
 * language columns are mapped here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class media_element_versions
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        public int major {get; set; }
        public int minor { get; set; }
        public int? is_primary { get; set; } = 0;
        public string related_primary_id { get; set; } = null;
        public string media_element_id { get; set; }

        public string preview_image_de { get; set; }
        public string file_path_de { get; set; }
        public string title_de { get; set; }
        public string cheat_sheet_de { get; set; }
        public string collection_items_de { get; set; } = null;
        public string sound_file_de { get; set; } = null;
        public string jump_to_media_element_id { get; set; }

        [ForeignKey("media_element_id")]
        public media_elements media_elements { get; set; }

        public media_element_versions()
        { 
        }
    }
}
