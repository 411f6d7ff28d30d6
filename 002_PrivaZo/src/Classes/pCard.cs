using System.Collections;
using System.Windows;

namespace PrivaZo.Classes
{
    /// <summary>
    /// Value copy of a PresentationCard, kept while the card strip is rebuilt.
    /// </summary>
    public class pCard
    {
        public string cardID;
        public string soundFilePath;
        public string idToJump;
        public int isScrollable;
        public ArrayList imagesCollection;
        public string imagePath;
        public string fullImagePath;
        public Visibility isImagesCircleVisible;
        public Visibility isSmallRedLineVisible;
        public string cardType;
        public int SwitchSeconds;
        public bool isSelected = true;
    }
}
