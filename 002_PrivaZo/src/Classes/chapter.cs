/*
 * Entity for a chapters row. A chapter belongs to a module through module_id and may nest under a
 * parent chapter through parent_id; its child chapters and media elements are navigation
 * collections. Titles are separate columns per language. Nullable ints mirror columns that may be
 * NULL. DBCache uses a NULL parent_id to find top-level chapters and skips rows where fes is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class chapter
    {
        [Key,Column(Order = 0)]
        public string id { get; set; }
        public string module_id { get; set; }
        public string parent_id { get; set; }
        public int? topic_number { get; set; }
        
        public string barcode { get; set; } = null;
        public string title_de { get; set; } = null;
        public string title_it { get; set; } = null;
        public string title_fr { get; set; } = null;
        public string title_en { get; set; } = null;
        public string color { get; set; } = null;
        public int? sort { get; set; } = null;
        public string sort_long { get; set; } = null;
        public int is_created_by_user { get; set; } = 0;
        public int? is_deactivated { get; set; } = null;
        public int is_hidden{ get; set; } = 0;
        /// <summary>
        /// Set at construction to the local time as text, in the current culture's format.
        /// </summary>
        public string modified{ get; set; } = DateTime.Now.ToString();
        public int? fes { get; set; } = null;
        public int? teacher_default_chapter { get; set; } = null;
        public int? teacher_mb_chapter { get; set; } = null;
        public int? teacher_wb_chapter { get; set; } = null;
        public int? teacher_id { get; set; } = null; // Added to assigned chapters to teachers


        [ForeignKey("module_id")]
        public module module { get; set; }
        [ForeignKey("parent_id")]
        public ICollection<chapter> chapters { get; set; }

        public ICollection<media_elements> media_elements { get; set; }

        public chapter()
        {

        }
    }
}
