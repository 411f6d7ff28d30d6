/*
 * Plain data holder for one question, the type of DC_Fragenkatalog.currentQuestion. Every field is
 * a string except the three flags isthreeimages, isvideo and isnumber, which start false and are
 * set by whoever fills the object.
 */
namespace PrivaZo.Classes
{
    class dQuestion
    {
        public string id;
        public string amtl_nr;
        public string sylevex_nr;
        public string ref_a;
        public string ref_pkw;
        public string points;
        public string image;
        public string image_2;
        public string image_3;
        public bool isthreeimages = false;
        public string video;
        public string video_start_pic;
        public string video_end_pic;
        public bool isvideo = false;
        public string answer_1;
        public string answer_2;
        public string answer_3;
        public string qt_answer_1;
        public string qt_answer_2;
        public string qt_answer_3;
        public string text_before_answers;
        public string number_answer_1;
        public string number_answer_2;
        public string qt_number_answer_1;
        public string qt_number_answer_2;
        public bool isnumber = false;
        public string comment;
        public string question;
        public string qt_question;
        public string answers_heading;
        public string modules;
        public string caption;
    }
}
