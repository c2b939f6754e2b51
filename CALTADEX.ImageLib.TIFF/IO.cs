/*
 * Reads TIFF files into Image objects and writes Image objects back as TIFF files; each page holds
 * ushort samples, tag metadata and a calibration. Reading follows the chain of IFDs on one stream
 * and takes each tag's value either from its entry or from the file offset the entry points to.
 * From those tags it builds a page and chooses a calibration from special tags, then decodes every
 * page's strips in parallel on separate file streams. Writing lays down the header, each page's
 * uncompressed strips and strip arrays, then one IFD per page, then the values too large for an
 * entry, and seeks back to patch offsets learned later. An optional 32-byte hash is reserved
 * during the IFD pass and filled in after everything else has been written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CALTADEX.ImageLib.Mimera;
using CALTADEX.ImageLib.TIFF.Internal;

namespace CALTADEX.ImageLib.TIFF
{
    public static class IO
    {
        /// <summary>
        /// Upper bound of 268,435,456 bytes for the buffer one strip is read through in
        /// readImageData; a longer strip is read in repeated slices through the same buffer.
        /// </summary>
        private const int maxChunkSize = 1 << 28;
        /// <summary>
        /// Bookkeeping kept per page while writing: where each raster strip landed, its length in
        /// bytes, and where the arrays listing them were written, so the later IFD pass can refer
        /// to them.
        /// </summary>
        private class StripInfo
        {
            /// <summary>
            /// File position of the uint32 array of strip offsets; the StripOffsets entry points
            /// here only when the page has more than one strip.
            /// </summary>
            public long stripOffsetArrayPos { get; set; }
            /// <summary>
            /// File position of the uint32 array of strip byte counts, used by the StripByteCounts
            /// entry under the same one-strip rule.
            /// </summary>
            public long stripByteCountArrayPos { get; set; }
            public List<long> stripOffset { get; } = new();
            public List<long> stripByteCount { get; } = new();
            /// <summary>
            /// Rows in each strip except possibly the last; also written out as the RowsPerStrip
            /// tag.
            /// </summary>
            public long rowsPerStrip { get; set; }

        };

        /// <summary>
        /// A tag value too large for the 4-byte entry field: the entry gets a zero at
        /// pointerPosition, and once all IFDs are written the data is appended and that zero
        /// overwritten with dataPosition.
        /// </summary>
        private class DeferredWrite
        {
            public long pointerPosition { get; set; }
            public long dataPosition { get; set; }
            /// <summary>
            /// Only byte[], string and double are handled when the data is finally written; any
            /// other type throws NotSupportedException at that point.
            /// </summary>
            public object data { get; set; }
        }

        /// <summary>
        /// Opens the file once for the header and IFD chain and again for each page's pixel data;
        /// the returned Image gets its verification state from MimeraHash.verify on the first page.
        /// </summary>
        public static async Task<Image> read(string path)
        {
            byte[] header = new byte[8];
            using FileStream stream = File.OpenRead(path);
            {
                // The 8-byte header holds the byte-order mark, the version word at offset 2 and
                // the first IFD offset at offset 4; this check sits outside the try block, so its
                // exception is not rewrapped.
                if ((await stream.ReadAsync(header, 0, 8)) != 8)
                    throw new TiffReadException("IncompleteHeader");
                // Only the first byte is checked: 'M' selects big-endian conversion and any other
                // value falls back to little-endian.
                IByteConversion byteOrder = header[0] == 'M' ? new MotorolaValues() : new IntelValues();
                validateTiffVersion(byteOrder.ToUInt16(header, 2));
                // An offset of zero means there is no directory, so the loop below does not run.
                uint nextDirectoryPosition = byteOrder.ToUInt32(header, 4);
                // Each page is keyed back to its resolved tags so the parallel pixel pass can find
                // that page's strip offsets, bit depth and compression.
                var tagsRef = new Dictionary<Page, Tag[]>();
                try
                {
                    var pages = new List<Page>();
                    // Each IFD ends with the offset of the next, and the chain stops at zero;
                    // pages are named by position, so the third directory becomes "Channel 3".
                    while (nextDirectoryPosition > 0)
                    {
                        IFD directory = await readIFD(stream, byteOrder, nextDirectoryPosition);
                        nextDirectoryPosition = directory.nextDirectoryPosition;
                        // Resolving values seeks the shared stream, which is why readIFD takes an
                        // explicit position on each pass instead of continuing from where the
                        // stream stands.
                        var tags = await readPendingTagValues(stream, byteOrder, directory.tags);
                        var page = TiffPage.PageFromTags("Channel " + (pages.Count + 1), tags);
                        tagsRef[page] = tags;

                        // special cases
                        Tag tag_MelanieOD = Tag.find(tags, TagID.MelanieOD);
                        var tag_MdFileTag = Tag.find(tags, TagID.MolecularDynamicsFileTag);
                        var tag_MdScalePixel = Tag.find(tags, TagID.MolecularDynamicsScalePixel);
                        var tag_greyResponseCurve = Tag.find(tags, TagID.GreyResponseCurve);
                        var tag_greyResponseUnit = Tag.find(tags, TagID.GreyResponseUnit);
                        // Full-scale sample value for the page, e.g. 8 bits gives 255 and 16 bits
                        // gives 65535; it sizes the calibrations and the expected length of a grey
                        // response curve.
                        var maxVal = (int)Math.Pow(2, page.bitsPerSample) - 1;
                        
                        // Called for every page, even when a later branch chooses another
                        // calibration, because it also fills page.metadata for these images.
                        var azureSapphireHeader = parseAzureMetadata(page, tags);
                        // Branches are tried in order and the first match wins: MelanieOD data,
                        // then the MD file tag equal to 2 or to 128 together with a scale pixel,
                        // then a .gel extension, all four only under Mode.ParseGEL; then an EDR
                        // header with DynamicBit above 16, e.g. 32 gives a divisor of 2; then a
                        // grey response curve.
                        if (Mode.ParseGEL && tag_MelanieOD != null)
                            page.calibration = MelanieCalibration.fromBytes(
                                tag_MelanieOD.byteArrayValue, byteOrder);
                        else if (Mode.ParseGEL && tag_MdFileTag != null && tag_MdScalePixel != null && tag_MdFileTag.intValue == 2)
                            page.calibration = new MolecularDynamicsCal(maxVal, true, tag_MdScalePixel.rationalValue);
                        else if (Mode.ParseGEL && tag_MdFileTag != null && tag_MdScalePixel != null && tag_MdFileTag.intValue == 128)
                            page.calibration = new MolecularDynamicsCal(maxVal, false, tag_MdScalePixel.rationalValue);
                        else if (Mode.ParseGEL && path.ToLower().EndsWith(".gel"))
                            page.calibration = new MolecularDynamicsCal(maxVal, true, 2.3283971314147342e-005);
                        else if (azureSapphireHeader != null && azureSapphireHeader.DynamicBit > 16)
                            page.calibration = new AzureEDRCalibration(azureSapphireHeader.DynamicBit / 16);
                        else if (tag_greyResponseCurve != null && tag_greyResponseUnit != null)
                        {
                            // map values through greyResponseCurve array. Depends on greyResponseUnit
                            // to interpret. If there are 2^(sample depth) curve values, this isn't doing
                            // anything outside of the mapping.
                            uint greyUnit = tag_greyResponseUnit.intValue;
                            // A GreyResponseUnit of n scales curve entries by 10^-n, e.g. unit 3
                            // turns a stored 1500 into 1.5.
                            double multiplier = 1 / Math.Pow(10, greyUnit);
                            // The curve may arrive as a 16-bit or a 32-bit array; if neither form
                            // is present greyResponses stays null and no lookup is built.
                            double[] greyResponses = tag_greyResponseCurve.wordArrayValue != null ? [.. tag_greyResponseCurve.wordArrayValue.Select(x => x * multiplier)] : tag_greyResponseCurve.intArrayValue?.Select(x => x * multiplier).ToArray();
                            // A lookup table is built only with exactly one entry per possible
                            // sample, e.g. 256 entries for 8-bit data; otherwise the page falls
                            // through to ZeroCal.
                            if (greyResponses != null && greyResponses.Length == maxVal + 1)
                                page.calibration = new LookupCal(greyResponses);
                        }
                        // Every page leaves the loop with a calibration; ZeroCal built from the
                        // full-scale value is the fallback.
                        if (page.calibration == null)
                            page.calibration = new ZeroCal((int)Math.Pow(2, page.bitsPerSample) - 1);
                        pages.Add(page);
                    };
                    // read the pixels on as many available threads as we can
                    // We'll open more file pointers instead of seeking before each read
                    await Task.WhenAll(pages.Select(async p =>
                    {
                        // Each task opens its own FileStream because readImageData sets Position
                        // for every strip, and a shared stream would let concurrent strip reads
                        // interfere.
                        using (var pagestream = File.OpenRead(path))
                        {
                            p.pixels = await readImageData(pagestream, byteOrder, tagsRef[p]);
                            pagestream.Close();
                        }
                    }));
                    stream.Close();
                    // Pages keep IFD order, and the first page is the one checked against the
                    // hash.
                    return new Image("TIFF", path, pages.ToArray(), MimeraHash.verify(pages[0], path));
                }
                catch (Exception e)
                {
                    // Any failure after the header, including NotSupportedException from
                    // unsupported layouts, reaches the caller as TiffReadException with the
                    // original as inner exception.
                    throw new TiffReadException(e.Message, e);
                }
            }

        }


        // for now, we assume that if it's an azure image, it's an Azure/Sapphire EDR. For other
        // metadata, we return null and they'll get exposed as Page.metadata
        private static Azure.Image.Processing.ImageInfoSapphire parseAzureMetadata(Page page, Tag[] tags)
        {
            // Only pages whose metadata has the key "40092" are treated this way; for any other
            // page nothing is parsed and null is returned.
            bool isAzureImage = page.metadata.ContainsKey("40092");
            if(!isAzureImage)
                return null;
            // A missing key 305 counts the same as an exact, case-sensitive match on the first
            // software string, so such files take the ImageInfoSapphire branch.
            bool isAzureOrSapphire = !page.metadata.TryGetValue("305", out var softwareNameObj) || softwareNameObj as string == "Sapphire";
            // Only consulted when the first test fails; it selects the ImageInfoAIS branch.
            var isAzureImagingSystems = page.metadata.TryGetValue("305", out var anotherSoftwareNameObj) && anotherSoftwareNameObj as string == "Azure Imaging Systems";
            if (isAzureOrSapphire || isAzureImagingSystems)
            {
                // The info tag may be absent, in which case the populate calls receive null rather
                // than a parsed header.
                var tag = Tag.find(tags, TagID.AzureImageInfo);
                if (isAzureOrSapphire)
                {
                    // Only this branch returns a header, which read uses to decide on an EDR
                    // calibration; the AIS branch only adds to metadata and yields null.
                    var azureSapphireHeader = tag == null ? null : Azure.Image.Processing.ImageInfoSapphire.parse(tag.byteArrayValue);
                    Azure.Image.Processing.Formatting_Sapphire.populate(azureSapphireHeader, page.bitsPerSample, page.metadata);
                    return azureSapphireHeader;
                }
                else
                    Azure.Image.Processing.Formatting_AIS.populate(tag == null ? null : Azure.Image.Processing.ImageInfoAIS.parse(tag.byteArrayValue), page.metadata);
            }
            return null;
        }
        /// <summary>
        /// Writes in the host's byte order with uncompressed strips; raster, strip arrays, IFDs and
        /// deferred data follow one another, with seeks back to patch offsets that are known only
        /// later.
        /// </summary>
        public static async Task write(Image image, string path)
        {
            // Read access is needed too, because the optional hash at the end is computed by
            // reading the written file back.
            using var dest = File.Open(path, FileMode.Create, FileAccess.ReadWrite);
            // Assigned before any local function that adds to it is called; the local functions
            // capture this variable.
            List<DeferredWrite> deferredWrites;
            // BitConverter emits host byte order, which matches the byte-order mark chosen below.
            async Task writeUInt32(uint x) => await dest.WriteAsync(BitConverter.GetBytes(x));
            async Task writeUInt16(ushort x) => await dest.WriteAsync(BitConverter.GetBytes(x));
            // Writes one complete 12-byte entry whose value fits inline: id, type, count, then
            // exactly four value bytes.
            async Task writeTag(TagID id, TiffType typ, uint count, object val)
            {
                await writeUInt16((ushort)id);
                await writeUInt16((ushort)typ);
                await writeUInt32(count);
                if (typ == TiffType.word)
                {
                    // The boxed value must be exactly this CLR type, e.g. an int passed for a word
                    // tag fails here instead of writing the wrong bytes.
                    assertType(val, typeof(ushort));
                    // The word is widened to four bytes so the entry keeps its fixed 12-byte size.
                    await writeUInt32((ushort)val);
                }
                else if (typ == TiffType.dword)
                {
                    assertType(val, typeof(uint));
                    await writeUInt32((uint)val);
                }
                else if (typ == TiffType.ascii)
                {
                    assertType(val, typeof(string));
                    // Inline ASCII is padded with NULs to four bytes; its only caller,
                    // writeAsciiTag, sends strings of at most four characters here.
                    await dest.WriteAsync(Encoding.ASCII.GetBytes(((string)val).PadRight(4, '\0')));
                }

                else
                    throw new NotSupportedException("Bad type");
            }
            // Writes the entry header for a value stored later and returns the record, so a caller
            // can find out where the data landed, as the hash step does.
            async Task<DeferredWrite> writeDeferredTag(TagID id, TiffType typ, uint count, object val)
            {
                await writeUInt16((ushort)id);
                await writeUInt16((ushort)typ);
                await writeUInt32(count);
                // Only these types can be deferred; a rational always is, since its numerator and
                // denominator need eight bytes.
                if (typ == TiffType.ascii || typ == TiffType.@byte || typ == TiffType.rational)
                {
                    var def = new DeferredWrite()
                    {
                        dataPosition = -1,
                        pointerPosition = dest.Position,
                        data = val,
                    };
                    deferredWrites.Add(def);
                    // warning - we can only pass up to an int (4 bytes) here, but
                    // we have exhausted the space sufficient for deferred writes
                    // so we write a dummy value, and try to fix it up later.
                    await writeUInt32(0);
                    return def;

                }
                else
                    throw new NotSupportedException("Undeferrable type");
            }
            // ASCII is NUL-terminated; up to 4 bytes of it sit in the entry itself
            async Task writeAsciiTag(TagID id, string ascii)
            {
                // The count includes the terminator, so "N/A" becomes four bytes and stays inline,
                // while the 19-character timestamp becomes 20 and is deferred.
                ascii += "\0";
                if (ascii.Length <= 4) await writeTag(id, TiffType.ascii, (uint)ascii.Length, ascii);
                else await writeDeferredTag(id, TiffType.ascii, (uint)ascii.Length, ascii);
            }

            // The first byte of the value 1 shows the host's order: on a little-endian host it is
            // 1 and the mark is "II", otherwise "MM".
            byte byteOrderMark = (byte)(BitConverter.GetBytes((ushort)1)[0] == 1 ? 'I' : 'M');
            await dest.WriteAsync(new byte[] { byteOrderMark, byteOrderMark });
            await writeUInt16(42); // TIFF version number
            long firstIFDMarkerPos = dest.Position; // we return to this location to substitute the correct offset once we know it
            await writeUInt32(0);
            deferredWrites = new List<DeferredWrite>();
            // One StripInfo per page, indexed the same way as image.page.
            var pageLocations = image.page.Select(_ => new StripInfo()).ToArray();
            // write the rasters
            for (int pagei = 0; pagei < image.page.Length; pagei++)
            {
                var page = image.page[pagei];
                // Aims at about 64 strips per page, e.g. a height of 1000 gives 15 rows per strip;
                // images shorter than 64 rows get one row per strip.
                pageLocations[pagei].rowsPerStrip = Math.Max(1, page.height / 64);
                // Strip length is in bytes and stride in samples: width 200, 15 rows, one sample
                // and 16 bits give a 6000-byte strip covering 3000 samples.
                int baseStripLen = (int)(page.width * pageLocations[pagei].rowsPerStrip * page.samplesPerPixel * (page.bitsPerSample / 8));
                int stripStride = (int)(page.width * pageLocations[pagei].rowsPerStrip * page.samplesPerPixel);
                var buf = new byte[baseStripLen];
                // Any depth other than 8 bits is written as two bytes per sample.
                if (page.bitsPerSample == 8)
                {
                    for (int i = 0; i < page.pixels.Count; i += stripStride)
                    {
                        // split it into strips. each strip needs at least one row
                        int stripLen = Math.Min(baseStripLen, page.pixels.Count - i);
                        // The strip's offset is recorded before its bytes are written, so it is
                        // the file position of the strip's first byte.
                        pageLocations[pagei].stripOffset.Add(dest.Position);
                        pageLocations[pagei].stripByteCount.Add(stripLen);
                        // Each sample is narrowed to a single byte.
                        for (int j = 0; j < stripLen; j++)
                            buf[j] = (byte)(page.pixels[j + i]);
                        await dest.WriteAsync(buf, 0, stripLen);
                    };
                }
                else
                {
                    // Strips advance by stripStride samples and the last is shorter, e.g. 200,000
                    // samples at 3000 per strip leave 2000 samples, or 4000 bytes, for the 67th
                    // strip.
                    for (int i = 0; i < page.pixels.Count; i += (stripStride))
                    {
                        // split it into strips. each strip needs at least one row
                        int stripLen = Math.Min(baseStripLen, ((page.pixels.Count - i) * 2));
                        pageLocations[pagei].stripOffset.Add(dest.Position);
                        pageLocations[pagei].stripByteCount.Add(stripLen);
                        int halfStripLen = stripLen / 2;
                        for (int j = 0; j < halfStripLen; j++)
                        {
                            // Host byte order again, matching the mark written in the header.
                            var u16 = BitConverter.GetBytes(page.pixels[j + i]);
                            buf[j * 2] = u16[0];
                            buf[j * 2 + 1] = u16[1];
                        }
                        await dest.WriteAsync(buf, 0, stripLen);
                    };
                }
                // Both arrays follow each page's raster; with a single strip they are still
                // written but not referenced, since the IFD then stores the value inline.
                pageLocations[pagei].stripByteCountArrayPos = dest.Position;
                foreach (var s in pageLocations[pagei].stripByteCount) await writeUInt32((uint)s);
                pageLocations[pagei].stripOffsetArrayPos = dest.Position;
                foreach (var s in pageLocations[pagei].stripOffset) await writeUInt32((uint)s);
            }
            // write the IFDs
            long startOfIFDs = dest.Position;
            // Now that the start of the IFDs is known, the zero at offset 4 is patched and the
            // stream returns to the end.
            dest.Position = firstIFDMarkerPos;
            await writeUInt32((uint)startOfIFDs);
            dest.Position = startOfIFDs;
            object meta;
            DeferredWrite deferredHash = null;
            for (int pagei = 0; pagei < image.page.Length; pagei++)
            {
                var page = image.page[pagei];
                var locs = pageLocations[pagei];
                string photoKey = ((int)TagID.PhotometricInterpretation).ToString();
                // Photometric interpretation comes from the metadata; valueOr turns a missing key
                // or a wrong array type into 0.
                ushort photo = valueOr<ushort>(() => ((ushort[])page.metadata[photoKey])[0], 0);
                bool gotMelanieOD = page.metadata.ContainsKey("36864");
                
                bool gotMdFileTag = page.metadata.ContainsKey("33445");
                bool gotMdScaleTag = page.metadata.ContainsKey("33446");
                bool gotMdPrepDateTag = page.metadata.ContainsKey("33450");
                bool gotMdPrepTimeTag = page.metadata.ContainsKey("33451");
                bool gotMdUnitsTag = page.metadata.ContainsKey("33452");

                // The hash tag is only carried on the first page's IFD.
                bool gotMimeraHashTag = pagei == 0 && page.metadata.ContainsKey("65280");

                // 20 counts the entries written unconditionally below, from ImageWidth through
                // ImageDescription; adding or removing one of them requires changing this
                // constant, or the count word no longer matches the entries that follow.
                var tagcount = 
                    (ushort)(20
                    + (gotMimeraHashTag ? 1 : 0)
                    + (gotMelanieOD ? 1 : 0)
                    + (gotMdFileTag ? 1 : 0) + (gotMdScaleTag ? 1 : 0)
                    + (gotMdPrepDateTag ? 1 : 0) + (gotMdPrepTimeTag ? 1 : 0) + (gotMdUnitsTag ? 1 : 0));
                await writeUInt16(tagcount); // number of tags
                await writeTag(TagID.ImageWidth, TiffType.dword, 1, (uint)page.width);
                await writeTag(TagID.ImageLength, TiffType.dword, 1, (uint)page.height);
                await writeTag(TagID.BitsPerSample, TiffType.word, 1, (ushort)page.bitsPerSample);
                await writeTag(TagID.Compression, TiffType.word, 1, (ushort)1); // 1 == uncompressed
                await writeTag(TagID.PhotometricInterpretation, TiffType.word, 1, photo);
                await writeTag(TagID.RowsPerStrip, TiffType.dword, 1, (uint)locs.rowsPerStrip);
                // With one strip the byte count or offset itself goes in the entry; with more, the
                // entry points at the uint32 array written after the raster.
                await writeTag(TagID.StripByteCounts, TiffType.dword, (uint)locs.stripByteCount.Count, (uint)(locs.stripByteCount.Count == 1 ? locs.stripByteCount[0] : locs.stripByteCountArrayPos));
                await writeTag(TagID.StripOffsets, TiffType.dword, (uint)locs.stripOffset.Count, (uint)(locs.stripOffset.Count == 1 ? locs.stripOffset[0] : locs.stripOffsetArrayPos)); // one strip: its value sits in the entry
                await writeTag(TagID.SamplesPerPixel, TiffType.word, 1, (ushort)page.samplesPerPixel);
                // Resolution unit defaults to 1 when the metadata lacks it.
                await writeTag(TagID.ResolutionUnit, TiffType.word, 1, page.metadata.TryGetValue("296", out meta) ? ((ushort[])meta)[0] : (ushort)1);
                // Minimum and maximum are taken over all samples, and assertType requires each of
                // them to be a ushort.
                await writeTag(TagID.MinSampleValue, TiffType.word, 1, page.pixels.Min());
                await writeTag(TagID.MaxSampleValue, TiffType.word, 1, page.pixels.Max());
                // An existing edit history is kept, and a new line with the current date is
                // appended after a newline.
                string edit = page.metadata.ContainsKey(((int)TagID.TL_ED_HISTORY).ToString()) ? page.metadata[((int)TagID.TL_ED_HISTORY).ToString()] as string : "";
                if (edit.Length > 0) edit += Environment.NewLine;
                edit += $"Edited by IQTL Image Editor on {DateTime.Now.ToShortDateString()}";
                await writeAsciiTag(TagID.TL_ED_HISTORY, edit);
                // This layout always gives 19 characters, 20 bytes with the terminator, so the
                // timestamp is always deferred.
                await writeAsciiTag(TagID.DateTime, DateTime.Now.ToString("yyyy:MM:dd HH:mm:ss"));
                // Resolutions default to 100 and are turned into numerator and denominator by
                // fractionalize when the deferred data is written.
                await writeDeferredTag(TagID.XResolution, TiffType.rational, 1, page.metadata.TryGetValue("282", out var xRes) ? ((double[])xRes)[0] : 100d);
                await writeDeferredTag(TagID.YResolution, TiffType.rational, 1, page.metadata.TryGetValue("283", out var yRes) ? ((double[])yRes)[0] : 100d);

                
                // A missing Make, Model or Software becomes "N/A", which fits inline once its
                // terminator is added.
                await writeAsciiTag(TagID.Make, page.metadata.TryGetValue("271", out object v) ? (string)v : "N/A");
                await writeAsciiTag(TagID.Model, page.metadata.TryGetValue("272", out v) ? (string)v : "N/A");
                await writeAsciiTag(TagID.Software, page.metadata.TryGetValue("305", out v) ? (string)v : "N/A");
                // ImageDescription also falls back to "N/A" when the stored value is not a string.
                await writeAsciiTag(TagID.ImageDescription, page.metadata.TryGetValue("270", out v) ? v as string ?? "N/A" : "N/A");
                // These tags are written back only when present in the metadata; the file tag is a
                // single inline uint32 and the scale pixel a deferred rational.
                if (gotMdFileTag)
                    await writeTag(TagID.MolecularDynamicsFileTag, TiffType.dword, 1, ((uint[])page.metadata["33445"])[0]);
                if (gotMdScaleTag)
                    await writeDeferredTag(TagID.MolecularDynamicsScalePixel, TiffType.rational, 1, ((double[])page.metadata["33446"])[0]);
                if (gotMdPrepDateTag)
                    await writeAsciiTag(TagID.MolecularDynamicsPreparationDate, page.metadata["33450"] as string);
                if (gotMdPrepTimeTag)
                    await writeAsciiTag(TagID.MolecularDynamicsPreparationTime, page.metadata["33451"] as string);
                if (gotMdUnitsTag)
                    await writeAsciiTag(TagID.MolecularDynamicsFileUnits, page.metadata["33452"] as string);
                
                // The byte array is deferred with its full length as the count.
                if (gotMelanieOD)
                {
                    var bytes = page.metadata["36864"] as byte[];
                    await writeDeferredTag(TagID.MelanieOD, TiffType.@byte, (uint)bytes.Length, bytes);
                }
                
                if (gotMimeraHashTag)
                {
                    // The 32 bytes are written as zeros for now; the returned record later gives
                    // the position to overwrite.
                    deferredHash = await writeDeferredTag(TagID.MimeraHash, TiffType.@byte, 32, new byte[32]);
                }
                // Deferred data is written only after all IFDs, so the next IFD starts right after
                // this 4-byte pointer; the last page writes 0 to end the chain.
                await writeUInt32((uint)(pagei == (image.page.Length - 1) ? 0 : dest.Position + 4)); // pointer to next directory marker here (0 if this is the last page)
            }

            // write the deferred data and fix up the pointers that refer to it
            foreach(var deferred in deferredWrites)
            {
                // Deferred data is appended in the order its entries were written, and each
                // entry's zero is patched with where its data starts.
                var actualPos = dest.Position;
                dest.Position = deferred.pointerPosition;
                // warning, we probably overflow here
                await writeUInt32((uint)actualPos);
                dest.Position = actualPos;
                // Kept so the hash step can seek to its reserved bytes.
                deferred.dataPosition = actualPos;
                if(deferred.data is byte[] bytes)
                    await dest.WriteAsync(bytes, 0, bytes.Length);
                else if(deferred.data is string str)
                {
                    var asciiBytes = Encoding.ASCII.GetBytes(str);
                    await dest.WriteAsync(asciiBytes, 0, asciiBytes.Length);
                }
                else if(deferred.data is double dub)
                {
                    // A rational takes eight bytes on disk, numerator first, then denominator.
                    var (numerator, denominator) = fractionalize(dub);
                    await writeUInt32(numerator);
                    await writeUInt32(denominator);
                }
                else
                    throw new NotSupportedException("Unsupported deferral");
            }

            // some images (maldi tof) require the image to hash to a certain value before
            // the associated metadata is applied. The hash can only be calculated once the
            // rest of the file has been written, so the bytes reserved for it are fixed up here
            if(deferredHash != null && image.cyverification == MimeraHash.Verification.Verified)
            {
                // Runs only when the first page carried the hash tag and the image was loaded as
                // verified; the hash covers the whole file with the 32 reserved bytes still zero,
                // and flushing first makes sure the read-back sees everything written.
                dest.Flush();
                dest.Position = 0;
                var hash = MimeraHash.hash(dest); // this algorithm is moderately slow!
                // The reserved bytes are then overwritten in place with the result.
                dest.Position = deferredHash.dataPosition;
                await dest.WriteAsync(hash, 0, 32);
            }
            dest.Flush();
            dest.Close();
        }

        // TIFF represents is numbers as numerator/denominator
        // this tries to store a value up in an accurate but efficient way
        // Examples - dValue = 2 => (2, 1)
        // dValue = pi => (1000000, 318309)
        // dValue = 1e-7 => (100, 1000000000)
        public static (uint numerator, uint denominator) fractionalize(double dValue)
        {
            // Whole numbers are stored over 1, e.g. 300 gives (300, 1).
            if (dValue % 1 == 0) return ((uint)dValue, 1);
            // Otherwise the numerator is fixed at a million and the denominator derived from it,
            // e.g. 0.5 gives (1000000, 2000000).
            var denominator = 1.0e6 / dValue;
            // When that denominator would not fit in a uint, a numerator of 100 is used instead.
            if(denominator > uint.MaxValue)
            {
                return (100, (uint)(100 / dValue));
            }
            else
                return (1000000, (uint)(denominator));
        }

        /// <summary>
        /// Any exception thrown by fn yields the fallback, so a missing key and a failed cast are
        /// treated alike.
        /// </summary>
        private static T valueOr<T>(Func<T> fn, T fallback)
        {
            try
            {
                return fn.Invoke();
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Requires an exact type match; a derived type or a different numeric type is rejected.
        /// </summary>
        private static void assertType(object val, Type type)
        {
            if (val.GetType() != type)
                throw new ApplicationException($"Unexpected type: wanted {type.Name}, got {val.GetType().Name}");
        }

        private struct IFD
        {
            public uint nextDirectoryPosition;
            public TiffTag[] tags;
        }

        /// <summary>
        /// Seeks to the given offset, reads the entry count, then entries of 12 bytes each and the
        /// trailing next-IFD offset; values are left for readPendingTagValues.
        /// </summary>
        private static async Task<IFD> readIFD(Stream stream, IByteConversion byteOrder, uint ifdPosition)
        {
            stream.Position = ifdPosition;
            var tagsPending = new List<TiffTag>();
            ushort entryCount = byteOrder.ToUInt16(await getBytes(stream, 2), 0);
            for (int tagIndex = 0; tagIndex < entryCount; tagIndex++)
            {
                var entry = await getBytes(stream, 12);
                ushort tag = byteOrder.ToUInt16(entry, 0);
                TiffType fieldType = (TiffType)byteOrder.ToUInt16(entry, 2);
                uint count = byteOrder.ToUInt32(entry, 4);
                // The last four entry bytes are kept undecoded, since whether they hold the value
                // or an offset depends on type and count.
                tagsPending.Add(new TiffTag()
                {
                    id = tag,
                    type = fieldType,
                    count = (int)count,
                    offset = new byte[] { entry[8], entry[9], entry[10], entry[11] },
                });
            }
            uint offsetForNextDirectory = byteOrder.ToUInt32(await getBytes(stream, 4), 0);
            return new IFD() { nextDirectoryPosition = offsetForNextDirectory, tags = tagsPending.ToArray() };
        }

        /// <summary>
        /// Version 43 marks BigTIFF and gets its own message; 42 is the only version accepted.
        /// </summary>
        private static void validateTiffVersion(ushort v)
        {
            if(v == 43) throw new TiffReadException("BigTIFF not yet supported");
            if (v != 42) throw new TiffReadException("Unsupported version: " + v);
        }

        /// <summary>
        /// Sums the bit widths of the last extraSamplesPerPixel samples and rounds up to whole
        /// bytes, e.g. one extra 8-bit sample gives 1 and one extra 1-bit sample also gives 1;
        /// readImageData rejects any nonzero result.
        /// </summary>
        private static uint calculateExtraBytesPerPixel(ushort[] bitsPerPixelPerSample, uint samplesPerPixel, uint extraSamplesPerPixel)
        {
            uint totalBitsRequiredByExtraSamples = 0;
            for (uint i = samplesPerPixel - extraSamplesPerPixel; i < samplesPerPixel; i++)
                totalBitsRequiredByExtraSamples += bitsPerPixelPerSample[i];
            return (totalBitsRequiredByExtraSamples + 7) / 8;
        }

        /// <summary>
        /// Types whose value may sit inline when it takes at most four bytes; rational is absent
        /// because a single value already needs eight.
        /// </summary>
        private static readonly TiffType[] tagTypesEncodableInOffsetField = { TiffType.dword, TiffType.word, TiffType.@byte, TiffType.signedshort, TiffType.signedbyte, TiffType.ascii, TiffType.undefine };

        /// <summary>
        /// One raw directory entry: offset holds the entry's last four bytes in file order, and
        /// count the number of values of type.
        /// </summary>
        private struct TiffTag
        {
            public uint id;
            public TiffType type;
            public byte[] offset;
            public int count;
        }


        /// <summary>
        /// Reads from the stream's current position, so callers depend on the order of their calls.
        /// </summary>
        private static async Task<byte[]> getBytes(Stream s, int n)
        {
            byte[] bytes = new byte[n];
            await s.ReadAsync(bytes, 0, n);
            return bytes;
        }

        /// <summary>
        /// Seeks first, so it works wherever earlier reads left the stream.
        /// </summary>
        private static async Task<byte[]> getBytesAt(Stream s, long pos, int n)
        {
            s.Position = pos;
            byte[] bytes = new byte[n];
            await s.ReadAsync(bytes, 0, n);
            return bytes;
        }

        private static object tagValueFromBytes(IByteConversion byteOrder, TiffTag t, byte[] bytes)
        {
            // Rejects entries whose data is shorter than count times the type size, which the
            // conversions below would otherwise index past.
            if (bytes.Length < t.count * TiffTypeSize.forType(t.type)) throw new TiffReadException("Tag data inconsistency - unexpected data length");

            switch (t.type)
            {
                case TiffType.@byte:
                    // Byte data of tag 700 is parsed as XML into a dictionary, AzureImageInfo
                    // stays raw for parseAzureMetadata, and ids 40091 to 40095 are decoded as
                    // UTF-8 text.
                    if (t.id == 700)
                        return parseXML(bytes);
                    if (t.id == (uint)TagID.AzureImageInfo)
                        return bytes;
                    if(t.id > 40090 && t.id < 40096)
                        return Encoding.UTF8.GetString(bytes);
                    else
                        return bytes;
                case TiffType.ascii:
                    // A single trailing NUL is dropped, so "abc\0" reads as "abc"; interior NULs
                    // are kept.
                    return Encoding.ASCII.GetString(bytes, 0, bytes.Last() == 0 ? bytes.Length - 1 : bytes.Length);
                case TiffType.word:
                    var words = new ushort[t.count];
                    for (int i = 0; i < t.count; i++)
                        words[i] = byteOrder.ToUInt16(bytes, i * 2);
                    return words;
                case TiffType.dword:
                    var dwords = new uint[t.count];
                    for (int i = 0; i < t.count; i++)
                        dwords[i] = byteOrder.ToUInt32(bytes, i * 4);
                    return dwords;
                case TiffType.rational:
                    var rationals = new double[t.count];
                    for(int i = 0; i < t.count; i++)
                    {
                        var numerator = byteOrder.ToUInt32(bytes, i*8);
                        var divisor = byteOrder.ToUInt32(bytes, i*8 + 4);
                        // Each rational is eight bytes; dividing as double means a zero divisor
                        // gives infinity or NaN instead of throwing.
                        rationals[i] = numerator / (double)(divisor);
                    }
                    return rationals;
                case TiffType.undefine:
                    return bytes;
            }
            // Unhandled types become a descriptive string rather than an error.
            return "[unsupported field data type (" + t.type + ")]";

        }

        // parse an xml blob content from the given tiff tag value channel into a dictionary suitable
        // to be added to a TiffPage.Metadata
        private static Dictionary<string, object> parseXML(byte[] bytes)
        {
            // Only leaf elements are kept, keyed by local name; duplicates get a counter, so three
            // leaves named Gain become Gain, Gain2 and Gain3.
            var doc = XElement.Parse(Encoding.UTF8.GetString(bytes));
            var details = new Dictionary<string, object>();
            foreach (var cur in doc.Descendants().Where(x => !x.HasElements))
            {
                var key = cur.Name.LocalName;
                var attempt = key;
                int appendInt = 2;
                while (details.ContainsKey(attempt)) attempt = key + appendInt++;
                details.Add(attempt, cur.Value);
            }
            return details;
        }

        private static async Task<Tag[]> readPendingTagValues(Stream stream, IByteConversion byteOrder, IEnumerable<TiffTag> pending)
        {
            var tags = new List<Tag>();
            // Entries with a count of zero are dropped and never become Tags.
            foreach (var pt in pending.Where(p => p.count != 0))
            {
                if (pt.id == (uint)TagID.MelanieOD && pt.count == 1)
                {
                    // a single-entry Melanie OD tag holds data that runs up to the end of the file
                    int melanieByteCount = (int)(stream.Length - byteOrder.ToUInt32(pt.offset, 0));
                    byte[] melanieData = await getBytesAt(stream, byteOrder.ToUInt32(pt.offset, 0), melanieByteCount);
                    tags.Add(new Tag(pt.id, tagValueFromBytes(byteOrder, pt, melanieData)));
                }
                else
                {
                    int byteCount = TiffTypeSize.forType(pt.type) * pt.count;
                    // Data of at most four bytes and of an inline-capable type comes from the
                    // entry itself, e.g. two words or one dword; larger data is read from the file
                    // at the offset.
                    bool inOffset = byteCount <= 4 && tagTypesEncodableInOffsetField.Contains(pt.type);
                    uint offsetAsInt = byteOrder.ToUInt32(pt.offset, 0);
                    // The slice takes the leading bytes of the field, where inline values sit.
                    byte[] data = inOffset ? pt.offset[..byteCount] : await getBytesAt(stream, offsetAsInt, byteCount);
                    tags.Add(new Tag(pt.id, tagValueFromBytes(byteOrder, pt, data)));
                    // remember where the hash tag's data was in case we want to overwrite
                    // this part of the file. Simpler than saving off the whole
                    // buffer and then indexing the tags by file offset.
                    if (pt.id == (uint)TagID.MimeraHash)
                        tags.Add(new Tag(TagID.MimeraHashLocation, offsetAsInt));
                }
            }
            return tags.ToArray();
        }

        private enum CompressionType { Unknown, None, Lzw, LzwHorizontalDiff }

        /// <summary>
        /// Reads all strips of one page in order into a single ushort array of width × height ×
        /// samples, widening 8-bit samples and converting 16-bit ones with the file's byte order,
        /// then undoes horizontal differencing when it was used.
        /// </summary>
        internal static async Task<IList<ushort>> readImageData(Stream stream, IByteConversion byteOrder, Tag[] tags)
        {
            // Constant sample encoding, strips, and offsets
            ushort[] bitsPerSample = Tag.find(tags, TagID.BitsPerSample).wordArrayValue;
            // The first sample's depth sets the byte width for all samples: two bytes above 8
            // bits, otherwise one.
            ushort maxBits = bitsPerSample[0];
            uint bytesPerSample = (uint)(maxBits > 8 ? 2 : 1);
            uint samplesPerPixel = Tag.find(tags, TagID.SamplesPerPixel)?.intValue ?? 1;
            uint pixelStride = bytesPerSample * samplesPerPixel;
            uint imageWidth = Tag.find(tags, TagID.ImageWidth).intValue;
            uint imageHeight = Tag.find(tags, TagID.ImageLength).intValue;

            // We need to know how many bytes per row to use to serialize into a memory buffer, so
            // extra samples that would make partial rows are not supported:
            uint extraSamplesPerPixel = Tag.find(tags, TagID.ExtraSamples)?.intValue ?? 0;
            if (IO.calculateExtraBytesPerPixel(bitsPerSample, samplesPerPixel, extraSamplesPerPixel) > 0)
                throw new NotSupportedException("extra bytes per pixel not implemented");
            var compressionMethod = establishCompressionTechnique(tags);
            // LZW strips are read through a decompressing wrapper around the file stream;
            // uncompressed strips are read from the stream directly.
            Func<Stream, Stream> compr = compressionMethod switch
            {
                CompressionType.Lzw or CompressionType.LzwHorizontalDiff => a => new LZW(a),
                CompressionType.None => a => a,
                _ => null,
            };
            Tag planarTag = Tag.find(tags, TagID.PlanarConfiguration);
            if (planarTag != null && planarTag.intValue != 1)
                throw new TiffReadException("Unsupported Planar Config");
            if (Tag.find(tags, TagID.TileWidth) != null)
                throw new NotSupportedException("Tiled tiffs not working yet");

            uint[] stripOffsets = Tag.find(tags, TagID.StripOffsets).intArrayValue;
            Tag stripByteCountTag = Tag.find(tags, TagID.StripByteCounts);
            Tag rowsPerStripTag = Tag.find(tags, TagID.RowsPerStrip);
            // A RowsPerStrip larger than the image is clamped to its height, and a missing tag
            // means the whole image is one strip.
            uint maxRowsPerStrip = rowsPerStripTag == null ? imageHeight : rowsPerStripTag.intValue > imageHeight ? imageHeight : rowsPerStripTag.intValue;
            (Func<int, uint> strips, int stripCount) = stripByteCountTag == null ? (new Func<int, uint>(_ => imageWidth * imageHeight * pixelStride), 1) : stripByteCountTag.integerArray();
            // Size in samples, checked against the runtime's array limit before allocating.
            long maxResultBufSize = (long)imageWidth * imageHeight * samplesPerPixel;
            if (maxResultBufSize > Array.MaxLength)
                throw new TiffReadException("Image dimensions too large");
            if (stripOffsets.Length < stripCount)
                throw new TiffReadException("Tag data inconsistency - missing strip offsets");
            var dest = new ushort[maxResultBufSize];
            long outputDestOffset = 0;
            for (int curStrip = 0; curStrip < stripCount; curStrip++)
            {
                // a compressed strip is read up to its decompressed length: its rows of the image
                long lengthTotal = compressionMethod == CompressionType.None ? strips(curStrip) : Math.Min(maxRowsPerStrip, imageHeight - curStrip * maxRowsPerStrip) * imageWidth * pixelStride;
                // A strip longer than maxChunkSize is read in several slices through this one
                // buffer.
                uint bytesRemaining = lengthTotal > maxChunkSize ? maxChunkSize : (uint)lengthTotal;
                byte[] buffer = new byte[bytesRemaining];
                long decompressedBytes = 0;
                // Each strip starts at its own offset and gets a fresh reader, so decompression
                // state never carries over from the previous strip.
                stream.Position = stripOffsets[curStrip];
                var dataReader = compr(stream);
                // ReadAsync may return fewer bytes than requested, so reading continues until the
                // strip's full length has arrived.
                while (decompressedBytes < lengthTotal)
                {
                    int sliceSize = (int)Math.Min(lengthTotal - decompressedBytes, bytesRemaining);
                    int numBytesRead = await dataReader.ReadAsync(buffer, 0, sliceSize);
                    if (numBytesRead < 1) throw new ApplicationException("Unexpected end of file");
                    decompressedBytes += numBytesRead;
                    // Converts the bytes just read into a count of samples, so the bounds check
                    // works in the units of dest.
                    long samplesInSlice = maxBits > 8 ? numBytesRead / 2 : numBytesRead;
                    if (outputDestOffset + samplesInSlice > dest.Length)
                        throw new TiffReadException("Strip data exceeds image dimensions");
                    if (maxBits > 8)
                        outputDestOffset += IO.reinterpretAsShort(buffer, numBytesRead, byteOrder, dest, outputDestOffset);
                    else
                        outputDestOffset += IO.convertToShort(buffer, numBytesRead, dest, outputDestOffset);
                }
                buffer = null;
                dataReader = null;
            }
            // predictor 2 stores each sample after a row's first pixel as its difference from the one before it
            if (compressionMethod == CompressionType.LzwHorizontalDiff)
                for (long i = 0; i < dest.Length; i++)
                    if (i % (imageWidth * samplesPerPixel) >= samplesPerPixel)
                        dest[i] = (ushort)((dest[i] + dest[i - samplesPerPixel]) & (maxBits > 8 ? 0xFFFF : 0xFF));
            // After undifferencing, a row stored as 10, 2, 3, 1 with one sample per pixel reads
            // 10, 12, 15, 16, each sum wrapped to 8 or 16 bits.
            return dest;
        }

        private static int reinterpretAsShort(byte[] buffer, int bufferlen, IByteConversion byteOrder, ushort[] dest, long offset)
        {
            // Returns the number of samples, not bytes, so the caller can advance its offset into
            // dest directly.
            int numSamplesRead = bufferlen / 2; // sizeof(ushort) is always 2
            for (int i = 0; i < numSamplesRead; i++)
                dest[i + offset] = byteOrder.ToUInt16(buffer, i * 2);
            return numSamplesRead;
        }
        /// <summary>
        /// Each byte becomes one sample, and the byte count is returned as the number of samples.
        /// </summary>
        private static int convertToShort(byte[] buffer, int bufferlen, ushort[] dest, long offset)
        {
            for (int i = 0; i < bufferlen; i++)
                dest[i + offset] = buffer[i];
            return bufferlen;
        }

        /// <summary>
        /// A missing Compression tag or value 1 means none, and value 5 is LZW: a Predictor of 1 or
        /// no Predictor gives plain LZW, 2 gives horizontal differencing; any other value is
        /// Unknown.
        /// </summary>
        private static CompressionType establishCompressionTechnique(Tag[] tags)
        {
            var c = Tag.find(tags, TagID.Compression);
            if (c == null) return CompressionType.None;
            uint compressionValue = c.intValue;
            if (compressionValue == 1)
                return CompressionType.None;
            if (compressionValue == 5) // LZW
            {
                uint predictor = 1;
                var p = Tag.find(tags, TagID.Predictor);
                if (p != null)
                    predictor = p.intValue;
                if (predictor == 1)
                    return CompressionType.Lzw;
                if (predictor == 2) // horizontal differencing
                    return CompressionType.LzwHorizontalDiff;
            }
            return CompressionType.Unknown;
        }
    }
}
