namespace PrivaZo.Classes
{
    public static partial class Globals
    {
        /* WINDOWS: the main screen, and the slide show's student-screen window while it is open */
        public static MainScreen windowMainScreen;
        public static wShowPresentation2 windowShowPresentation2;
    }
}
