// Stand-in for the FontAwesome.WPF library (icon font for WPF, not served here): the icons
// PrivaZo names. They start at 1, so an ImageAwesome whose Icon is never set draws nothing.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        ArrowLeft = 1, ArrowsH, CheckSquareOutline, ChevronLeft, ChevronRight, Close, Coffee, Columns,
        Comment, Desktop, Expand, Eye, EyeSlash, Folder, FolderOpen, FolderOutline, Image, LevelUp,
        PaintBrush, PauseCircle, PlayCircle, Share, Spinner, Star, StarOutline, StickyNote, Stop, Th,
        Trash, Upload, VideoCamera, VolumeUp
    }
}
