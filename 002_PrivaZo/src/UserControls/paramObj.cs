/*
 * Pairs a PresentationCard with its card's column dictionary in one object.
 */
using System.Collections.Generic;

namespace PrivaZo.UserControls
{
    public class paramObj
    {
        public PrivaZo.UserControls.PresentationCard pc;
        public Dictionary<string, string> card;
    }
}
