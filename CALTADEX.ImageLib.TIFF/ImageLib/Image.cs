using CALTADEX.ImageLib.Mimera;

namespace CALTADEX.ImageLib
{
    // An image as a codec reads or writes it: one or more pages and whether its Mimera hash held.
    public class Image
    {
        public Image(string format, string path, Page[] page, MimeraHash.Verification cyverification)
        {
            this.format = format;
            this.path = path;
            this.page = page;
            this.cyverification = cyverification;
        }

        public string format { get; }
        public string path { get; }
        public Page[] page { get; }
        public MimeraHash.Verification cyverification { get; }
    }
}
