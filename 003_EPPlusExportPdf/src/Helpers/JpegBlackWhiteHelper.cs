/*
 * Rewrites a baseline JPEG's entropy-coded scan so that it decodes as grayscale, while every
 * header byte stays as it was. MakeGrayscale asks FindSofMarker for the frame type, sends
 * progressive input to JpegProgressiveHelper, and otherwise runs TryTransform. TryTransform walks
 * the markers to collect the Huffman tables, sampling factors, restart interval, Adobe transform
 * flag and the bounds of the first scan. It then decodes each block with BitReader and Decode and
 * writes it out again through BitWriter, using the same tables' EncCode and EncLen. Anything it
 * cannot handle yields null, which becomes the unchanged input.
 */
using System.Collections.Generic;

namespace EPPlus.Export.Pdf.Helpers
{
    /// <summary>
    /// Makes a JPEG grayscale without decoding it to pixels.
    ///
    /// The luma coefficients (and, for YCCK, the K coefficients) are copied
    /// through bit for bit. Each chroma block is replaced by a neutral one
    /// (DC difference 0 followed by EOB). The headers are kept as they are.
    ///
    /// Handles interleaved baseline YCbCr and Adobe YCCK inputs. Progressive (SOF2)
    /// inputs are handed to JpegProgressiveHelper.ToGrayBaseline.
    /// </summary>
    internal static class JpegBlackWhiteHelper
    {
        /// <summary>
        /// Grayscale conversion. A SOF2 (progressive) input goes through
        /// JpegProgressiveHelper.ToGrayBaseline. Other inputs take the coefficient
        /// path. Anything unhandled returns the original, so the caller can fall
        /// back to another path.
        /// </summary>
        internal static byte[] MakeGrayscale(byte[] jpeg)
        {
            // Malformed data that indexes past the end of a truncated segment throws, and the
            // catch turns that into the unchanged input.
            try
            {
                int sof = FindSofMarker(jpeg);
                // 0xC2 is the progressive frame marker; a null from the progressive converter also
                // falls back to the original bytes.
                if (sof == 0xC2)
                {
                    // Progressive input has its own converter.
                    var baseline = JpegProgressiveHelper.ToGrayBaseline(jpeg);
                    return baseline ?? jpeg;
                }
                // TryTransform returns null for any input it declines, so the input is returned as
                // is.
                var result = TryTransform(jpeg);
                return result ?? jpeg;
            }
            catch
            {
                return jpeg;
            }
        }

        /// <summary>
        /// Returns the first SOF marker before the scan. Returns -1 if there is
        /// none or the data is not a JPEG.
        /// </summary>
        private static int FindSofMarker(byte[] d)
        {
            // Requires the SOI bytes FF D8 at the start; shorter data or other bytes give -1.
            if (d == null || d.Length < 4 || (d[0] & 0xFF) != 0xFF || (d[1] & 0xFF) != 0xD8)
                return -1;
            int pos = 2;
            while (pos + 1 < d.Length)
            {
                // Bytes that are not 0xFF are skipped one at a time until a marker prefix is
                // found.
                if ((d[pos] & 0xFF) != 0xFF) { pos++; continue; }
                int mk = d[pos + 1] & 0xFF;
                // FF FF is fill, so step one byte and let the following FF act as the prefix.
                if (mk == 0xFF) { pos++; continue; }
                // SOI, EOI and RST0-RST7 have no length field, so only the two marker bytes are
                // skipped.
                if (mk == 0xD8 || mk == 0xD9 || (mk >= 0xD0 && mk <= 0xD7)) { pos += 2; continue; }
                // C0-CF minus DHT (C4), JPG (C8) and DAC (CC) are the frame-start markers, so the
                // first one met is the frame type.
                if (mk >= 0xC0 && mk <= 0xCF && mk != 0xC4 && mk != 0xC8 && mk != 0xCC)
                    return mk; // any SOF (baseline 0xC0/0xC1 or progressive 0xC2)
                // Reaching SOS means no frame header came before the scan.
                if (mk == 0xDA) break;
                // The big-endian length counts its own two bytes but not the marker, hence the
                // step of 2 + segLen.
                int segLen = ((d[pos + 2] & 0xFF) << 8) | (d[pos + 3] & 0xFF);
                pos += 2 + segLen;
            }
            return -1;
        }

        // ---------------- Huffman table (canonical, decode + encode) ----------------
        private sealed class Huff
        {
            /// <summary>
            /// Bits[l] is the number of codes of length l for l from 1 to 16; index 0 is unused.
            /// </summary>
            public byte[] Bits = new byte[17];    // bits[len]
            public byte[] Vals;                   // values in canonical order
            /// <summary>
            /// For each length l, MinCode and MaxCode bound the codes of that length and ValPtr is
            /// the index in Vals of the first one; MaxCode -1 marks a length with no codes.
            /// </summary>
            public int[] MinCode = new int[17];
            public int[] MaxCode = new int[17];
            public int[] ValPtr = new int[17];
            /// <summary>
            /// Canonical code generation: codes of one length are consecutive, and moving to the
            /// next length doubles the next free code. Example: Bits[2]=2 and Bits[3]=1 give sizes
            /// 2,2,3 and codes 00, 01, 100, so MinCode[2]=0, MaxCode[2]=1, MinCode[3]=MaxCode[3]=4
            /// and ValPtr[3]=2.
            /// </summary>
            public void Build()
            {
                int N = 0;
                var huffsize = new int[257];
                for (int l = 1; l <= 16; l++)
                    for (int i = 0; i < Bits[l]; i++) huffsize[N++] = l;
                // The 0 after the last size is what stops the generation loop.
                huffsize[N] = 0;
                var huffcode = new int[257];
                int k = 0, code = 0, si = huffsize[0];
                if (N > 0)
                {
                    while (true)
                    {
                        huffcode[k] = code; code++; k++;
                        if (huffsize[k] != si)
                        {
                            if (huffsize[k] == 0) break;
                            // Doubles once for each length step, which also skips lengths that
                            // have no codes.
                            do { code <<= 1; si++; } while (huffsize[k] != si);
                        }
                    }
                }
                int j = 0;
                for (int l = 1; l <= 16; l++)
                {
                    if (Bits[l] == 0) MaxCode[l] = -1;
                    else
                    {
                        ValPtr[l] = j; MinCode[l] = huffcode[j];
                        j += Bits[l]; MaxCode[l] = huffcode[j - 1];
                    }
                }
                // Inverts the table for encoding, indexed by symbol value; a symbol absent from
                // Vals keeps EncLen 0, which the converter treats as unencodable.
                for (int i = 0; i < N; i++)
                {
                    EncCode[Vals[i]] = huffcode[i];
                    EncLen[Vals[i]] = huffsize[i];
                }
            }
            public int[] EncCode = new int[256];
            public int[] EncLen = new int[256];
        }

        // ---------------- Bit reader with byte stuffing + RSTn handling ----------------
        private sealed class BitReader
        {
            private readonly byte[] d;
            private readonly int end;
            /// <summary>
            /// buf holds the current byte and cnt the number of its bits still unread, most
            /// significant first.
            /// </summary>
            private int pos, buf, cnt;
            public BitReader(byte[] data, int start, int stop) { d = data; pos = start; end = stop; }
            public int Bit()
            {
                if (cnt == 0)
                {
                    // Past the scan end it yields zero bits instead of failing.
                    if (pos >= end) return 0;
                    int v = d[pos++] & 0xFF;
                    // An FF 00 pair in coded data stands for a data byte FF, so the 00 is dropped.
                    if (v == 0xFF && pos < end && (d[pos] & 0xFF) == 0) pos++; // stuffed 00
                    buf = v; cnt = 8;
                }
                cnt--;
                return (buf >> cnt) & 1;
            }
            public int Bits(int n) { int r = 0; while (n-- > 0) r = (r << 1) | Bit(); return r; }
            /// <summary>
            /// Drops the unread padding bits of the current byte, then skips an RSTn marker if one
            /// comes next.
            /// </summary>
            public void RestartAlign() { cnt = 0; if (pos + 1 < end && (d[pos] & 0xFF) == 0xFF && (d[pos + 1] & 0xFF) >= 0xD0 && (d[pos + 1] & 0xFF) <= 0xD7) pos += 2; }
        }

        // ---------------- Bit writer with 0xFF byte stuffing ----------------
        private sealed class BitWriter
        {
            public readonly List<byte> Out = new List<byte>();
            private int acc, cnt;
            public void Write(int code, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    // Bits are taken most significant first and packed into acc until a byte is
                    // full.
                    acc = (acc << 1) | ((code >> i) & 1);
                    if (++cnt == 8)
                    {
                        byte b = (byte)acc;
                        // A data byte FF must be followed by 00 so that decoders do not read it as
                        // a marker.
                        Out.Add(b); if (b == 0xFF) Out.Add(0x00);
                        acc = 0; cnt = 0;
                    }
                }
            }
            /// <summary>
            /// Pads the partial byte with 1 bits: the low 8-cnt bits of 127 are all ones, so with
            /// cnt 3 it writes 11111.
            /// </summary>
            public void FlushToByte() { if (cnt > 0) Write((1 << 7) - 1, 8 - cnt); }
            /// <summary>
            /// Restart markers cycle from D0 to D7; rst counts how many have been written.
            /// </summary>
            public void EmitRst() { FlushToByte(); Out.Add(0xFF); Out.Add((byte)(0xD0 + (rst & 7))); rst++; }
            private int rst;
        }

        /// <summary>
        /// Extends the code one bit at a time until it is at most MaxCode for its length, then uses
        /// the offset from MinCode to index that length's run of Vals. With the table above, bits
        /// 1,0,0 pass length 1 (empty) and length 2 (2 &gt; 1) and match 4 at length 3, giving
        /// Vals[2].
        /// </summary>
        private static int Decode(BitReader br, Huff h)
        {
            int l = 1, v = br.Bit();
            while (h.MaxCode[l] < 0 || v > h.MaxCode[l])
            {
                v = (v << 1) | br.Bit();
                // No match within 16 bits yields symbol 0.
                if (++l > 16) return 0;
            }
            return h.Vals[h.ValPtr[l] + v - h.MinCode[l]] & 0xFF;
        }

        // ---------------- Main converter ----------------
        private static byte[] TryTransform(byte[] d)
        {
            // Without the SOI bytes the data is not taken as a JPEG.
            if (d == null || d.Length < 4 || (d[0] & 0xFF) != 0xFF || (d[1] & 0xFF) != 0xD8)
                return null;

            // Tables are indexed by the 4-bit table id that DHT defines and SOS refers to.
            var htDc = new Huff[4];
            var htAc = new Huff[4];
            int nComp = 0;
            var compId = new int[4];
            // hs and vs hold the horizontal and vertical sampling factors of each component, in
            // SOF order.
            var hs = new int[4];
            var vs = new int[4];

            int width = 0, height = 0, restartInterval = 0;
            int maxH = 1, maxV = 1;
            int sosComps = 0;
            int scanDataStart = -1, scanDataEnd = -1;

            var scanComp = new int[4];
            var scanDc = new int[4];
            var scanAc = new int[4];
            int adobeTransform = -1;

            int pos = 2;
            while (pos + 1 < d.Length)
            {
                if ((d[pos] & 0xFF) != 0xFF) { pos++; continue; }
                int marker = d[pos + 1] & 0xFF;
                if (marker == 0xFF) { pos++; continue; }
                if (marker == 0xD9) break;
                // Progressive, lossless, hierarchical and arithmetic-coded frames are declined.
                if (marker == 0xC2 || marker == 0xC3
                    || (marker >= 0xC5 && marker <= 0xCB) || (marker >= 0xCD && marker <= 0xCF))
                    return null;

                int segLen = ((d[pos + 2] & 0xFF) << 8) | (d[pos + 3] & 0xFF);
                int p = pos + 4;
                int segEnd = pos + 2 + segLen;

                if (marker == 0xC0 || marker == 0xC1)
                {
                    // SOF fields after the length: precision, height, width, component count, then
                    // three bytes per component (id, sampling nibbles, quantization table).
                    height = ((d[p + 1] & 0xFF) << 8) | (d[p + 2] & 0xFF);
                    width = ((d[p + 3] & 0xFF) << 8) | (d[p + 4] & 0xFF);
                    nComp = d[p + 5] & 0xFF;
                    // Only 3-component (YCbCr) and 4-component (YCCK) frames qualify.
                    if (nComp != 3 && nComp != 4) return null;
                    for (int i = 0; i < nComp; i++)
                    {
                        int o = p + 6 + i * 3;
                        compId[i] = d[o] & 0xFF;
                        hs[i] = (d[o + 1] >> 4) & 0xF;
                        vs[i] = d[o + 1] & 0xF;
                        // Sampling factors outside 1-4 are rejected, which also bounds the number
                        // of blocks per MCU.
                        if (hs[i] < 1 || hs[i] > 4 || vs[i] < 1 || vs[i] > 4) return null;
                        if (hs[i] > maxH) maxH = hs[i];
                        if (vs[i] > maxV) maxV = vs[i];
                    }
                }
                else if (marker == 0xEE && segLen >= 14 && d[p] == 'A' && d[p + 1] == 'd' && d[p + 2] == 'o' && d[p + 3] == 'b' && d[p + 4] == 'e')
                {
                    // Adobe APP14 - its color-transform flag disambiguates
                    // YCCK (transform == 2, the normal Photoshop CMYK form)
                    // from plain CMYK (transform == 0).
                    adobeTransform = d[p + 11] & 0xFF;
                }
                else if (marker == 0xC4)
                {
                    // One DHT segment may define several tables; each starts with a class/id byte
                    // (class 0 is DC, otherwise AC), then 16 length counts and the symbols.
                    int q = p;
                    while (q < segEnd)
                    {
                        int tc = (d[q] >> 4) & 0xF, th = d[q] & 0xF; q++;
                        var lens = new byte[17]; int total = 0;
                        for (int l = 1; l <= 16; l++) { lens[l] = d[q++]; total += lens[l]; }
                        var vals = new byte[total];
                        for (int i = 0; i < total; i++) vals[i] = d[q++];
                        var hf = new Huff { Bits = lens, Vals = vals };
                        hf.Build();
                        if (tc == 0) htDc[th] = hf; else htAc[th] = hf;
                    }
                }
                else if (marker == 0xDD)
                {
                    // Number of MCUs between RST markers; 0 means there are no restarts.
                    restartInterval = ((d[p] & 0xFF) << 8) | (d[p + 1] & 0xFF);
                }
                else if (marker == 0xDA)
                {
                    // Each scan entry gives a component id, plus DC and AC table ids in the two
                    // nibbles of one byte; scanComp stores the component's SOF index.
                    sosComps = d[p] & 0xFF;
                    for (int i = 0; i < sosComps; i++)
                    {
                        int cid = d[p + 1 + i * 2] & 0xFF;
                        int ta = d[p + 2 + i * 2] & 0xFF;
                        int cidx = 0;
                        for (int c = 0; c < nComp; c++) if (compId[c] == cid) cidx = c;
                        scanComp[i] = cidx;
                        scanDc[i] = (ta >> 4) & 0xF;
                        scanAc[i] = ta & 0xF;
                    }
                    // The three header bytes after the component list are Ss, Se and Ah/Al, so the
                    // coded data starts after them.
                    scanDataStart = p + 1 + sosComps * 2 + 3; // skip Ss,Se,AhAl
                    int sp;
                    // The scan ends at the first FF that is not followed by 00 (stuffing) or D0-D7
                    // (restart), so RST markers stay inside the range being rewritten.
                    for (sp = scanDataStart; sp + 1 < d.Length; sp++)
                    {
                        if ((d[sp] & 0xFF) != 0xFF) continue;
                        int nxt = d[sp + 1] & 0xFF;
                        if (nxt == 0x00) continue;
                        if (nxt >= 0xD0 && nxt <= 0xD7) continue;
                        scanDataEnd = sp; break;
                    }
                    // Only the first scan is converted, and the marker walk stops here.
                    break;
                }
                pos += 2 + segLen;
            }

            if (scanDataStart < 0 || scanDataEnd < 0 || width == 0 || height == 0) return null;
            // A 3-component file is accepted unless APP14 says transform 0 (channels stored
            // untransformed), and a 4-component one needs APP14 transform 2 (YCCK); both need one
            // scan that carries every component.
            bool ycbcr = nComp == 3 && sosComps == 3 && adobeTransform != 0;
            bool ycck = nComp == 4 && sosComps == 4 && adobeTransform == 2;
            if (!ycbcr && !ycck) return null;

            var br = new BitReader(d, scanDataStart, scanDataEnd);
            var bw = new BitWriter();

            // MCU counts round up: width 100 with maxH 2 gives MCUs 16 pixels wide and (100 + 15)
            // / 16 = 7 columns.
            int mcusX = (width + 8 * maxH - 1) / (8 * maxH);
            int mcusY = (height + 8 * maxV - 1) / (8 * maxV);
            long mcuTotal = (long)mcusX * mcusY;
            long processed = 0;

            // Every block takes at least two coded bits (DC and first AC symbol),
            // so the scan data bounds how many blocks the image can hold.
            long blocksPerMcu = 0;
            for (int s = 0; s < sosComps; s++)
                blocksPerMcu += hs[scanComp[s]] * vs[scanComp[s]];
            // Example: 4:2:0 YCbCr has 4 + 1 + 1 = 6 blocks per MCU, so 7x7 MCUs need at least 588
            // bits, or 74 bytes of scan data. Less than that is rejected before the loop, which
            // would otherwise keep reading zero bits past the end.
            if (mcuTotal * blocksPerMcu * 2 > (long)(scanDataEnd - scanDataStart) * 8) return null;

            while (processed < mcuTotal)
            {
                // Before every restartInterval-th MCU, the input holds an RST marker and the
                // output gets one numbered from RST0 in the same cycle. The copied DC differences
                // therefore keep meeting the same predictor resets.
                if (restartInterval > 0 && processed > 0 && processed % restartInterval == 0)
                {
                    bw.EmitRst();      // RSTn sits between MCUs, align both streams
                    br.RestartAlign();
                }

                for (int scan = 0; scan < sosComps; scan++)
                {
                    var dcT = htDc[scanDc[scan]];
                    var acT = htAc[scanAc[scan]];
                    if (dcT == null || acT == null) return null;
                    // keep is false for the second and third components in SOF order (Cb and Cr);
                    // luma and, for YCCK, K are copied.
                    bool keep = scanComp[scan] != 1 && scanComp[scan] != 2;
                    int blocks = hs[scanComp[scan]] * vs[scanComp[scan]];
                    for (int b = 0; b < blocks; b++)
                    {
                        // The DC symbol t is the bit size of the difference and is followed by t
                        // raw bits; both are copied unchanged for kept blocks.
                        int t = Decode(br, dcT);
                        int diffBits = br.Bits(t);
                        if (keep)
                        {
                            // The same table is used to re-encode, so a decoded symbol must have a
                            // code in it; EncLen 0 means it has none.
                            if (dcT.EncLen[t] == 0) return null;
                            bw.Write(dcT.EncCode[t], dcT.EncLen[t]);
                            if (t > 0) bw.Write(diffBits, t);
                        }

                        // AC (63)
                        int k = 1;
                        while (k < 64)
                        {
                            // rs packs a zero run in its high nibble and the bit size of the next
                            // value in its low nibble.
                            int rs = Decode(br, acT);
                            int rr = rs >> 4, ss = rs & 0xF;
                            if (ss == 0)
                            {
                                if (keep)
                                {
                                    if (acT.EncLen[rs] == 0) return null;
                                    bw.Write(acT.EncCode[rs], acT.EncLen[rs]);
                                }
                                // Symbol 0x00 is EOB; 0xF0 (ZRL) stands for sixteen zeros, and the
                                // block continues after it.
                                if (rr != 15) break; // EOB
                                k += 16;
                                continue;
                            }
                            int valBits = br.Bits(ss);
                            if (keep)
                            {
                                if (acT.EncLen[rs] == 0) return null;
                                bw.Write(acT.EncCode[rs], acT.EncLen[rs]);
                                bw.Write(valBits, ss);
                            }
                            // A value ends a run of rr zeros, so the position advances by rr + 1;
                            // at 64 the loop ends without an EOB.
                            k += rr + 1;
                        }

                        // Dropped chroma blocks are still fully decoded to keep the reader in
                        // step. Writing a DC difference of 0 in every block keeps the chroma
                        // predictor at 0, which is mid-level after the level shift, so Cb and Cr
                        // decode as neutral.
                        if (!keep)
                        {
                            // substitute neutral chroma: DC diff 0, AC EOB
                            if (dcT.EncLen[0] == 0 || acT.EncLen[0] == 0) return null;
                            bw.Write(dcT.EncCode[0], dcT.EncLen[0]);
                            bw.Write(acT.EncCode[0], acT.EncLen[0]);
                        }
                    }
                }
                processed++;
            }

            // ---- assemble output: original headers, new scan data, original tail ----
            bw.FlushToByte();
            var outList = new List<byte>(d.Length);
            // Everything before the coded data, including all tables and the SOS header, is copied
            // unchanged.
            for (int i = 0; i < scanDataStart; i++) outList.Add(d[i]);
            outList.AddRange(bw.Out);

            // The tail starts at the marker that ended the scan, typically EOI.
            for (int i = scanDataEnd; i < d.Length; i++) outList.Add(d[i]);

            return outList.ToArray();
        }
    }
}
