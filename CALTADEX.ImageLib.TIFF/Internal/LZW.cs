/*
 * Read serves bytes from pending and refills it one code at a time through decodeNext. decodeNext
 * takes codes from readCode and grows the string table through addEntry. They share the bit
 * buffer, table, nextCode, codeWidth and the previous string, so decoding is strictly sequential.
 * The stream is read-only and forward-only.
 */
using System;
using System.IO;

namespace CALTADEX.ImageLib.TIFF.Internal
{
    // Decodes TIFF LZW data (codes of 9 to 12 bits, most significant bit first, clear code 256,
    // end-of-information 257, code width growing one code early) read from the source stream's
    // current position.
    internal class LZW : Stream
    {
        private const int ClearCode = 256, EndOfInformation = 257, FirstFreeCode = 258, MaxCodes = 4096;
        private readonly Stream source;
        /// <summary>
        /// Entries 0..255 are single bytes and 256 and 257 stay null. Entries from 258 on are built
        /// while decoding.
        /// </summary>
        private readonly byte[][] table = new byte[MaxCodes][];
        /// <summary>
        /// bitBuffer holds the bitCount bits not yet consumed, in its low end.
        /// </summary>
        private int nextCode = FirstFreeCode, codeWidth = 9, bitBuffer, bitCount;
        /// <summary>
        /// previous is the last decoded string; pending is the string whose bytes Read has not yet
        /// handed out, starting at pendingPos.
        /// </summary>
        private byte[] previous, pending;
        private int pendingPos;
        private bool ended;

        public LZW(Stream source)
        {
            this.source = source;
            for (int i = 0; i < 256; i++)
                table[i] = new[] { (byte)i };
        }

        /// <summary>
        /// Returns fewer than count bytes only when the data has ended, and 0 once nothing is left.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int written = 0;
            while (written < count)
            {
                if (pending == null || pendingPos == pending.Length)
                {
                    if (ended || !decodeNext()) break;
                    // After a refill, the loop comes back round to copy from the new pending.
                    continue;
                }
                int n = Math.Min(count - written, pending.Length - pendingPos);
                Array.Copy(pending, pendingPos, buffer, offset + written, n);
                pendingPos += n;
                written += n;
            }
            return written;
        }

        private int readCode()
        {
            while (bitCount < codeWidth)
            {
                int b = source.ReadByte();
                // The end of the source counts as end-of-information, so truncated data ends the
                // output quietly.
                if (b < 0) return EndOfInformation;
                bitBuffer = (bitBuffer << 8) | b;
                bitCount += 8;
            }
            bitCount -= codeWidth;
            // For example, with width 9 and bytes 0xAB 0xCD buffered (16 bits), bitCount drops to
            // 7 and the code is 0xABCD >> 7 = 343.
            int code = (bitBuffer >> bitCount) & ((1 << codeWidth) - 1);
            // Dropping the consumed bits keeps the buffer below 2^12 bits, so the shift at 494
            // cannot overflow an int.
            bitBuffer &= (1 << bitCount) - 1;
            return code;
        }

        // decodes one code into pending; false at the end of the data
        private bool decodeNext()
        {
            int code = readCode();
            if (code == EndOfInformation)
            {
                ended = true;
                return false;
            }
            if (code == ClearCode)
            {
                nextCode = FirstFreeCode;
                codeWidth = 9;
                previous = null;
                // With previous null, the code after a clear adds no table entry.
                return true;
            }
            byte[] entry;
            if (code < nextCode && table[code] != null)
                entry = table[code];
            else if (code == nextCode && previous != null)
                entry = append(previous, previous[0]);
            else
                throw new InvalidDataException("Bad LZW code " + code);
            if (previous != null)
                addEntry(append(previous, entry[0]));
            previous = entry;
            pending = entry;
            pendingPos = 0;
            return true;
        }

        private void addEntry(byte[] entry)
        {
            if (nextCode < MaxCodes)
                table[nextCode++] = entry;
            // The width grows one code early: at width 9, once nextCode reaches 511, codes become
            // 10 bits wide.
            if (nextCode == (1 << codeWidth) - 1 && codeWidth < 12)
                codeWidth++;
        }

        private static byte[] append(byte[] prefix, byte b)
        {
            // A new array is built each time, so table entries never share or alter each other's
            // storage.
            var result = new byte[prefix.Length + 1];
            prefix.CopyTo(result, 0);
            result[prefix.Length] = b;
            return result;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
