// Stand-in for the FontAwesome.WPF library (icon font for WPF, not served here): the icons
// PrivaZo names. They start at 1, so an ImageAwesome whose Icon is never set draws nothing.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        ArrowLeft = 1, ArrowsH, CheckSquareOutline, ChevronLeft, ChevronRight, Close, Coffee, Columns,
        Comment, Desktop, Download, Exchange, Expand, Eye, EyeSlash, Folder, FolderOpen, FolderOutline,
        Home, Image, LevelUp, List, Magnet, PaintBrush, PauseCircle, Pencil, PlayCircle, QuestionCircle, Share,
        Spinner, Star, StarOutline, StickyNote, Stop, Th, Trash, Upload, Users, VideoCamera,
        VolumeUp
    }
}
