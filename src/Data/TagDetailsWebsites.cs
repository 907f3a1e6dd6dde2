/*
 * One website entry of a tag, filled by TagDetails from the index-suffixed website elements.
 */
using Evvonia.Helpers;
using Acr.UserDialogs;

namespace Evvonia.Data
{
    public class TagDetailsWebsites
    {
        public string URL { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Sort { get; set; }
        public string LogoURL { get; set; }
    }
}
