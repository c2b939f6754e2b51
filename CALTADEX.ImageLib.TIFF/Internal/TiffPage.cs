namespace CALTADEX.ImageLib.TIFF.Internal
{
    internal static class TiffPage
    {
        // a page with the size and sample layout its tags give, every tag's value in its
        // metadata under the tag number as text; the pixels are read later
        public static Page PageFromTags(string name, Tag[] tags)
        {
            var page = new Page(name,
                (int)Tag.find(tags, TagID.ImageWidth).intValue,
                (int)Tag.find(tags, TagID.ImageLength).intValue,
                (int)(Tag.find(tags, TagID.BitsPerSample)?.intValue ?? 1),
                (int)(Tag.find(tags, TagID.SamplesPerPixel)?.intValue ?? 1));
            foreach (var tag in tags)
                page.metadata[tag.id.ToString()] = tag.value;
            return page;
        }
    }
}
