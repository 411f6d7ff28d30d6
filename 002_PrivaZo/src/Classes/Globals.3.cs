using System.IO;
using System.Linq;

namespace PrivaZo.Classes
{
    public static partial class Globals
    {
        /// <summary>
        /// The hand-over folder, where the magnetic board (MagneticBoard.exe, a separate program)
        /// puts the images it exports.
        /// </summary>
        public static string boardExportPath => cachePath + @"Magnettafel\";

        /// <summary>
        /// The export timer's work while the magnetic board runs (every 3 s): each image (.png,
        /// .jpg, .gif) in the hand-over folder is moved into its taken\ subfolder, so it is added
        /// once, and saved to the teacher's own media folder 3 "Magnettafel" the way a white-board
        /// drawing is saved to folder 2. An image the board still writes can't be moved yet and
        /// waits for the next tick; the taken files are deleted when the program ends. The timer
        /// runs on a worker thread, so the work is done on the main window's dispatcher.
        /// </summary>
        public static void exportTimerWork(object state)
        {
            windowMainScreen.Dispatcher.Invoke(() =>
            {
                Directory.CreateDirectory(boardExportPath + "taken");
                foreach (string file in Directory.GetFiles(boardExportPath).Where(f => new[] { ".png", ".jpg", ".gif" }.Contains(Path.GetExtension(f).ToLower())))
                {
                    string taken = boardExportPath + @"taken\" + Path.GetFileName(file);
                    try
                    {
                        File.Delete(taken);
                        File.Move(file, taken);
                    }
                    catch (IOException) { continue; }
                    windowMainScreen.mainMediaWindow.setSelectedFolder = "folder3";
                    windowMainScreen.mainMediaWindow.saveExternalImage(taken);
                    windowMainScreen.mainMediaWindow.setSelectedFolder = "folder1";
                    addFileToDeleteList(taken);
                }
            });
        }
    }
}
