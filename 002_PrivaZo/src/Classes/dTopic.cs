namespace PrivaZo.Classes
{
    /// <summary>
    /// Question catalogue topic (sylevex_topics row) of a module.
    /// </summary>
    public class dTopic
    {
        public int topicid;
        public int moduleid;
        public string title;
    }
}
