namespace PrivaZo.Classes
{
    /// <summary>
    /// Question catalogue module (fragen_modules row); parentid 0 is a top-level module.
    /// </summary>
    public class dModule
    {
        public int moduleid;
        public int parentid;
        public string title;
    }
}
