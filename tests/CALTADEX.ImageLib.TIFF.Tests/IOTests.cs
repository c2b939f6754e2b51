/*
 * Tests the TIFF library's IO.read and IO.write. It reads sample files from the Data folder and
 * files built by TiffFile, then checks pixels, metadata keyed by the tag number as a string,
 * calibration and verification state. Pages built by MakePage are written to GUID-named temp files
 * and read back. Malformed headers must raise TiffReadException, and IO.fractionalize must turn
 * doubles into numerator/denominator pairs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALTADEX.ImageLib.Mimera;
using CALTADEX.ImageLib.TIFF.Internal;
using Xunit;

namespace CALTADEX.ImageLib.TIFF.Tests
{
    public class IOTests
    {
        // 8x4 images made with ImageMagick from samples i * step, i = 0..31
        [Theory]
        [InlineData("ii16.tif", 16, 1000)] // Intel byte order
        [InlineData("mm16.tif", 16, 1000)] // Motorola byte order
        [InlineData("lzw8.tif", 8, 8)]     // LZW, rows per strip 1000 on a 4-row image
        [InlineData("lzw16.tif", 16, 1000)] // LZW, two strips, 16-bit byte counts
        public async Task Read_GivesPixelsMetadataAndDefaultCalibration(string file, int bits, int step)
        {
            // Pixel i holds i * step: step 1000 gives 0..31000 in 16 bits, and step 8 keeps 8-bit
            // samples within 0..248.
            var image = await IO.read(Path.Combine("Data", file));
            var page = Assert.Single(image.page);
            Assert.Equal(("Channel 1", 8, 4, bits), (page.name, page.width, page.height, page.bitsPerSample));
            Assert.Equal(Enumerable.Range(0, 32).Select(i => (ushort)(i * step)), page.pixels);
            Assert.Equal(new ushort[] { 1 }, page.metadata["262"]);
            Assert.IsType<ZeroCal>(page.calibration);
            Assert.Equal(MimeraHash.Verification.NotVerified, image.cyverification);
        }

        [Theory]
        [InlineData(8, 1)]
        [InlineData(16, 250)]
        public async Task Read_UndoesHorizontalDifferencingOfLzwStrips(int bits, int scale)
        {
            // Two rows of four samples. The first sample of each row is kept and each later one is
            // stored as its difference from its left neighbour, wrapping on the cast. For example,
            // in 8 bits 3 - 250 becomes byte 9, and the decoder's 250 + 9 = 259 wraps back to 3.
            var pixels = new[] { 10, 250, 3, 3, 7, 6, 5, 4 }.Select(p => (ushort)(p * scale)).ToArray();
            var diffs = pixels.Select((p, i) => (ushort)(i % 4 == 0 ? p : p - pixels[i - 1]));
            // The 16-bit case scales values by 250 so the largest, 62500, still fits a ushort, and
            // its 16 bytes stay well below the 250-byte limit of TiffFile.Lzw.
            var strip = bits == 8 ? diffs.Select(d => (byte)d).ToArray() : diffs.SelectMany(BitConverter.GetBytes).ToArray();
            // Tag 259 value 5 selects LZW and tag 317 value 2 selects the horizontal predictor, so
            // the reader must decode and then undo the differences.
            string path = TiffFile.Write(".tif", 42, false, TiffFile.Lzw(strip), (258, new[] { (ushort)bits }), (259, new ushort[] { 5 }), (317, new ushort[] { 2 }));
            Assert.Equal(pixels, (await IO.read(path)).page[0].pixels);
        }

        [Fact]
        public async Task Read_GivesEachValueOfARationalTag()
        {
            // TiffFile stores each double as x * 1e6 over 1000000, so 0.5 and 2.0 come back
            // exactly.
            var page = (await IO.read(TiffFile.Write(".tif", 42, (282, new[] { 0.5, 2.0 })))).page[0];
            Assert.Equal(new[] { 0.5, 2.0 }, page.metadata["282"]);
        }

        [Fact]
        public async Task Read_GivesTheUndefinedValuesOfABigEndianFile()
        {
            // Five undefined bytes exceed the 4-byte value field, so in this Motorola-order file
            // they are placed at an offset that the reader must follow.
            var page = (await IO.read(TiffFile.Write(".tif", 42, true, null, (40000, (7, new byte[] { 1, 2, 3, 4, 5 }))))).page[0];
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, page.metadata["40000"]);
        }

        [Fact]
        public async Task Read_TakesTextAndUndefinedValuesOfUpTo4BytesFromTheEntry()
        {
            // "AB" plus its NUL is 3 bytes and the undefined pair is 2, so both sit in the entry's
            // own 4-byte field rather than at an offset.
            var page = (await IO.read(TiffFile.Write(".tif", 42, (270, "AB"), (40000, (7, new byte[] { 1, 2 }))))).page[0];
            Assert.Equal("AB", page.metadata["270"]);
            Assert.Equal(new byte[] { 1, 2 }, page.metadata["40000"]);
        }

        static Page MakePage(string name, int bits, int offset, int height = 70)
        {
            // Sample i is (i * 150 + offset) mod 2^bits. For 8 bits, i = 2 gives 301 mod 256 = 45,
            // and the per-page offset makes each page's pixels differ.
            var page = new Page(name, 5, height, bits) { pixels = Enumerable.Range(0, 5 * height).Select(i => (ushort)((i * 150 + offset) % (1 << bits))).ToArray() };
            page.metadata["270"] = "description " + name;
            page.metadata["271"] = "maker";
            page.metadata["282"] = new[] { 0.5 };
            return page;
        }

        static string TempPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");

        [Theory]
        [InlineData(8, 1, 70)]
        [InlineData(16, 1, 70)]
        [InlineData(16, 3, 70)]
        [InlineData(8, 1, 1)] // one row: a single strip
        public async Task Write_ReadsBackPagesPixelsAndMetadata(int bits, int pageCount, int height)
        {
            // Page p is named "Channel p" and uses p as its pixel offset.
            var pages = Enumerable.Range(1, pageCount).Select(p => MakePage("Channel " + p, bits, p, height)).ToArray();
            string path = TempPath();
            await IO.write(new Image("TIFF", path, pages, MimeraHash.Verification.NotVerified), path);
            var read = await IO.read(path);
            Assert.Equal(pageCount, read.page.Length);
            for (int p = 0; p < pageCount; p++)
            {
                Assert.Equal(pages[p].name, read.page[p].name);
                Assert.Equal(bits, read.page[p].bitsPerSample);
                Assert.Equal(pages[p].pixels, read.page[p].pixels);
                Assert.Equal(pages[p].metadata["270"], read.page[p].metadata["270"]);
                Assert.Equal("maker", read.page[p].metadata["271"]);
                Assert.Equal(new[] { 0.5 }, read.page[p].metadata["282"]);
            }
        }

        [Fact]
        public async Task Write_EndsTextWithNulAndPutsUpTo4BytesOfItInTheEntry()
        {
            string path = TempPath();
            await IO.write(new Image("TIFF", path, new[] { MakePage("Channel 1", 8, 0) }, MimeraHash.Verification.NotVerified), path);
            var bytes = File.ReadAllBytes(path);
            // "maker" with its NUL is 6 bytes, too long for the entry, so it is found elsewhere in
            // the file as raw bytes.
            Assert.True(bytes.AsSpan().IndexOf("maker\0"u8) > 0);
            // The bytes are tag 272 (16, 1), type ASCII (2, 0) and count 4, followed inline by the
            // 4 bytes of the value.
            Assert.True(bytes.AsSpan().IndexOf((byte[])[16, 1, 2, 0, 4, 0, 0, 0, .. "N/A\0"u8]) > 0); // Model 272, ASCII, 4 bytes: the placeholder
            Assert.Equal("N/A", (await IO.read(path)).page[0].metadata["272"]);
        }

        [Fact]
        public async Task Write_ReadsBackARationalWhoseDenominatorPasses2To31()
        {
            var page = MakePage("Channel 1", 8, 0);
            // The denominator 3333333333 passes 2^31 (2147483648) but fits in 32 unsigned bits, so
            // the read-back only matches to 12 places if it is taken as unsigned.
            page.metadata["282"] = new[] { 3e-4 }; // 1000000 / 3333333333
            string path = TempPath();
            await IO.write(new Image("TIFF", path, new[] { page }, MimeraHash.Verification.NotVerified), path);
            Assert.Equal(3e-4, ((double[])(await IO.read(path)).page[0].metadata["282"])[0], 12);
        }

        [Fact]
        public async Task Write_AppendsToTheEditHistoryOfAReadImage()
        {
            string first = TempPath(), second = TempPath();
            await IO.write(new Image("TIFF", first, new[] { MakePage("Channel 1", 8, 0) }, MimeraHash.Verification.NotVerified), first);
            // The image read from the first file is written again, so tag 65281 must hold one
            // "Edited by" line for each write.
            await IO.write(await IO.read(first), second);
            var history = (string)(await IO.read(second)).page[0].metadata["65281"];
            Assert.Equal(2, history.Split(Environment.NewLine).Count(l => l.StartsWith("Edited by")));
        }

        [Theory]
        [InlineData(MimeraHash.Verification.Verified, false, MimeraHash.Verification.Verified)]
        [InlineData(MimeraHash.Verification.Verified, true, MimeraHash.Verification.NotVerified)]
        [InlineData(MimeraHash.Verification.NotVerified, false, MimeraHash.Verification.NotVerified)]
        public async Task MimeraHash_IsFixedUpForVerifiedImagesAndCatchesTampering(MimeraHash.Verification written, bool tamper, MimeraHash.Verification expected)
        {
            var page = MakePage("Channel 1", 16, 0);
            // The page carries a 32-byte value under tag 65280. Writing a Verified image must give
            // a file that reads back as Verified, while a NotVerified image stays NotVerified.
            page.metadata["65280"] = new byte[32];
            string path = TempPath();
            await IO.write(new Image("TIFF", path, new[] { page }, written), path);
            if (tamper)
            {
                var bytes = File.ReadAllBytes(path);
                // Flipping one bit is enough for the read to report NotVerified.
                bytes[9] ^= 1; // a sample of the first strip
                File.WriteAllBytes(path, bytes);
            }
            Assert.Equal(expected, (await IO.read(path)).cyverification);
        }

        [Theory]
        [InlineData(43, "BigTIFF", null)]
        [InlineData(41, "Unsupported version: 41", null)]
        [InlineData(42, "Unsupported Planar Config", null, 284, 2)]
        [InlineData(42, "Tiled", typeof(NotSupportedException), 322, 16)]
        [InlineData(42, "extra bytes", typeof(NotSupportedException), 277, 2, 338, 1)]
        [InlineData(42, "exceeds image dimensions", null, 279, 9)]
        [InlineData(42, "missing strip offsets", null, 279, 4, 278, 1)]
        public async Task Read_RefusesWhatItCannotRead(int version, string message, Type inner, params int[] tags)
        {
            // 277 (samples per pixel) also gives 258 (bits per sample) one value per sample; 279 (strip byte
            // counts) gets two strips of t[1] bytes when 278 (rows per strip) is given
            var entries = tags.Chunk(2).Select(t => (t[0], (object)Enumerable.Repeat((ushort)t[1], tags.Contains(278) && t[0] == 279 ? 2 : 1).ToArray()))
                .Concat(tags.Contains(277) ? [(258, new ushort[] { 8, 8 })] : []).ToArray();
            // In the last row, tag 279 gets two strips of 4 bytes because 278 gives one row per
            // strip, but TiffFile's tag 273 holds a single offset. In the "exceeds" row, 9 bytes
            // exceed the 8 samples of the 4x2 image.
            string path = TiffFile.Write(".tif", (ushort)version, entries);
            // In every row the error is a TiffReadException; for the tiled and extra-samples rows
            // its inner exception must be a NotSupportedException.
            var e = await Assert.ThrowsAsync<TiffReadException>(() => IO.read(path));
            Assert.Contains(message, e.Message);
            if (inner != null)
                Assert.IsType(inner, e.InnerException);
        }

        [Theory]
        [InlineData(2, 2u, 1u)]
        [InlineData(Math.PI, 1000000u, 318309u)]
        [InlineData(1e-7, 100u, 1000000000u)]
        public void Fractionalize_GivesTheCommentsExamples(double value, uint numerator, uint denominator)
        {
            // 2 reduces exactly to 2/1, pi gives 1000000/318309, and 1e-7 gives 100/1000000000.
            Assert.Equal((numerator, denominator), IO.fractionalize(value));
        }
    }
}
