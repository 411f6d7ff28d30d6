/*
 * Per-teacher display and playback settings with their defaults. Videos and collections autoplay,
 * audios don't, the student screen is monitor 1, presentation time is shown, the second screen
 * starts closed and videos aren't limited to it. Both font sizes are kept as text, set to 14;
 * controls are centered; both panel sizes start at 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrivaZo.Classes
{
    public class teacher_settings
    {
        public int id { get; set; }
        public int teacher_id { get; set; }
        public int autoplay_videos { get; set; } = 1;
        public int autoplay_audios { get; set; } = 0;
        public int student_screen_monitor_nr { get; set; } = 1;
        public int autoplay_collections { get; set; } = 1;
        public int display_presentation_time { get; set; } = 1; 
        public int videos_on_sec_screen_only { get; set; } = 0;
        public int is_second_screen_open { get; set; } = 0;
        public String font_size_long { get; set; } = "14";
        public String font_size_short { get; set; } = "14";
        public String controls_position { get; set; } = "center";
        public Double sp_leftpanel_width { get; set; } = 0;
        public Double sp_bottompanel_height { get; set; } = 0;
        public DateTime created_at { get; set; } = DateTime.Now;
        public DateTime updated_at { get; set; } = DateTime.Now;

        public teacher_settings()
        { 
        
        }
    }
}
