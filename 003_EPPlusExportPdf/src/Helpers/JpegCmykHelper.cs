/*
 * Decodes a baseline four-component JPEG into one 8-bit luminance value per pixel. Decode walks
 * the markers to collect the quantization and Huffman tables, the component sampling factors and
 * the Adobe APP14 flag, then decodes the first scan block by block. HDec and BitR turn Huffman
 * codes into zigzag coefficients, which are dequantized, passed through Idct8x8 and stored
 * level-shifted in each component's Plane. A final pass reads all four planes at every pixel
 * through Sample, undoes Adobe inversion, converts CMYK to RGB and weights the result into luma.
 * TryDecode wraps Decode so that an exception becomes false.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Export.Pdf.Helpers
{
    /// <summary>
    /// Decodes a baseline 4-component (CMYK) JPEG to 8-bit gray pixels.
    ///
    /// Some inputs are rejected so that the caller can fall back. These are
    /// progressive, lossless, hierarchical and arithmetic-coded files, files
    /// with a restart interval, files whose first scan does not carry all four
    /// components, and Adobe YCCK (APP14 transform 2).
    ///
    /// If an Adobe APP14 segment is present, the channels are treated as
    /// inverted.
    /// </summary>
    internal class JpegCmykHelper
    {
        /// <summary>
        /// Decodes one CMYK JPEG into 8-bit gray pixels.
        /// </summary>
        internal static bool TryDecode(byte[] jpeg, out int width, out int height, out byte[] gray)
        {
            width = 0; height = 0; gray = null;
            try
            {
                return Decode(jpeg, out width, out height, out gray);
            }
            catch
            {
                // Malformed input that indexes past the data throws, and that is reported as false
                // so the caller can use another path.
                return false;
            }
        }

        /// <summary>
        /// 1-D basis row b is sqrt(2/N) * cos(pi*(2y+1)*b/16), b==0 at 1/sqrt(8).
        /// </summary>
        private static double[,] BuildIdctBasis()
        {
            // C[b, y] is basis function b at sample y. With this scaling the transform is
            // orthonormal: row 0 is 1/sqrt(8) ≈ 0.354, so a DC-only block with coefficient F gives
            // F/8 at every sample.
            var C = new double[8, 8];
            for (int b = 0; b < 8; b++)
            {
                double norm = (b == 0 ? Math.Sqrt(1.0 / 8.0) : Math.Sqrt(2.0 / 8.0));
                for (int y = 0; y < 8; y++)
                    C[b, y] = norm * Math.Cos((2 * y + 1) * b * Math.PI / 16.0);
            }
            return C;
        }

        /// <summary>
        /// ZZ[i] is the row-major position in the 8x8 block of the i-th coefficient in zigzag
        /// order; for example, ZZ[2] = 8 is row 1, column 0.
        /// </summary>
        private static readonly int[] ZZ = new int[64]
        {
             0,  1,  8, 16,  9,  2,  3, 10,
            17, 24, 32, 25, 18, 11,  4,  5,
            12, 19, 26, 33, 40, 48, 41, 34,
            27, 20, 13,  6,  7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36,
            29, 22, 15, 23, 30, 37, 44, 51,
            58, 59, 52, 45, 38, 31, 39, 46,
            53, 60, 61, 54, 47, 55, 62, 63
        };

        /// <summary>
        /// Built once and shared by every block.
        /// </summary>
        private static readonly double[,] CC = BuildIdctBasis();

        /// <summary>
        /// Two-dimensional inverse DCT with a dense double-precision separable
        /// transform: f = C^T * F * C with C as in BuildIdctBasis.
        /// </summary>
        private static void Idct8x8(double[] f, double[] outp)
        {
            var t = new double[64];
            // First pass: t[x, v] = sum over u of C[u, x] * f[u, v], the inverse along the first
            // frequency index.
            for (int x = 0; x < 8; x++)
                for (int v = 0; v < 8; v++)
                {
                    double s = 0;
                    for (int u = 0; u < 8; u++)
                        s += CC[u, x] * f[u * 8 + v];
                    t[x * 8 + v] = s;
                }
            // Second pass along the second index. outp is row-major with x as the row, which
            // matches how Decode copies pix rows into the plane. Each block costs two passes of
            // 512 multiply-adds.
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 8; y++)
                {
                    double s = 0;
                    for (int v = 0; v < 8; v++)
                        s += t[x * 8 + v] * CC[v, y];
                    outp[x * 8 + y] = s;
                }
        }

        /// <summary>
        /// Values below 2^(s-1) are negative: for s = 3, v = 2 gives 2 - 8 + 1 = -5 and v = 5 stays
        /// 5. Both callers pass s of at least 1.
        /// </summary>
        private static int Extend(int v, int s)
        {
            // JPEG receive/extend of an s-bit magnitude category.
            return v < (1 << (s - 1)) ? v - (1 << s) + 1 : v;
        }

        // Huffman tables (baseline: 4 DC, 4 AC).
        private sealed class HDec
        {
            public byte[] Vals;
            /// <summary>
            /// Per code length, MinCode and MaxCode bound the codes and ValPtr indexes the first
            /// symbol in Vals; MaxCode -1 marks a length with no codes.
            /// </summary>
            public int[] MinCode = new int[17], MaxCode = new int[17], ValPtr = new int[17];

            /// <summary>
            /// bits1to16[l] counts the codes of length l; index 0 is unused.
            /// </summary>
            public static HDec Build(byte[] bits1to16, byte[] vals)
            {
                var h = new HDec { Vals = vals };
                var bits = new List<int>();
                for (int l = 1; l <= 16; l++)
                    for (int i = 0; i < bits1to16[l]; i++)
                        bits.Add(l);
                var code = new int[bits.Count];
                int c = 0, idx = 0;
                if (bits.Count > 0)
                {
                    // Codes of equal length are consecutive, and after each length the next code
                    // is doubled, even across lengths with no codes. Lengths 2,2,3 give 00 and 01,
                    // then 2 is doubled to 4, which is code 100.
                    int size = bits[0];
                    while (idx < bits.Count)
                    {
                        while (idx < bits.Count && bits[idx] == size)
                        {
                            code[idx] = c; c++; idx++;
                        }
                        c <<= 1; size++;
                    }
                }
                int k = 0;
                for (int l = 1; l <= 16; l++)
                {
                    if (bits1to16[l] == 0) { h.MaxCode[l] = -1; continue; }
                    h.ValPtr[l] = k; h.MinCode[l] = code[k]; k += bits1to16[l]; h.MaxCode[l] = code[k - 1];
                }
                return h;
            }
        }

        /// <summary>
        /// Extends the code one bit at a time until it fits under MaxCode for its length; the
        /// offset from MinCode then picks the symbol. A code longer than 16 bits yields symbol 0.
        /// </summary>
        private static int Decode(BitR br, HDec t)
        {
            int code = br.Bit();
            int l = 1;
            while (l <= 16 && (t.MaxCode[l] < 0 || code > t.MaxCode[l]))
            { code = (code << 1) | br.Bit(); l++; }
            if (l > 16) return 0;
            return t.Vals[t.ValPtr[l] + code - t.MinCode[l]] & 0xFF;
        }

        private sealed class BitR
        {
            private readonly byte[] d;
            private int pos, end, buf, cnt;
            public BitR(byte[] data, int start, int stop) { d = data; pos = start; end = stop; }
            public int Bit()
            {
                if (cnt == 0)
                {
                    // Past the scan end, zero bytes are supplied, so truncated data decodes as
                    // zeros instead of throwing.
                    int v = pos < end ? (d[pos] & 0xFF) : 0; pos++;
                    // FF 00 in coded data is a literal FF, and the 00 is skipped.
                    if (v == 0xFF && pos < d.Length && (d[pos] & 0xFF) == 0) pos++;
                    buf = v; cnt = 8;
                }
                cnt--;
                return (buf >> cnt) & 1;
            }
            public int Bits(int n) { int r = 0; while (n-- > 0) r = (r << 1) | Bit(); return r; }
            /// <summary>
            /// Discards the unread bits of the current byte.
            /// </summary>
            public void Align() { cnt = 0; }
        }

        private sealed class Comp
        {
            public int Id, SamplingH, SamplingV, QuantTable;
            /// <summary>
            /// Plane holds level-shifted samples for this component's whole MCU-padded area.
            /// </summary>
            public double[] Plane;
            public int PlaneWidth, PlaneHeight;
            /// <summary>
            /// Running DC value: each block's DC is the previous block's plus its coded difference.
            /// </summary>
            public int Pred;
        }

        private static bool Decode(byte[] d, out int width, out int height, out byte[] gray)
        {
            width = height = 0; gray = null;
            if (d == null || d.Length < 4 || (d[0] & 0xFF) != 0xFF || (d[1] & 0xFF) != 0xD8) return false;

            var qt = new int[4][];
            var htDc = new HDec[4];
            var htAc = new HDec[4];
            var comps = new List<Comp>();
            int imgH = 0, imgWFull = 0;
            int restartInterval = 0;
            bool adobeInvert = false;       // Adobe APP14 present => inverted CMYK storage
            int adobeTransform = -1;        // transform 2 (YCCK) is not decoded here
            var scan = new List<(int comp, int dc, int ac)>();
            int scanStart = -1, scanEnd = -1;

            // Minimal marker walk: collect tables, components, then the scan.
            int pos = 2;
            // Non-FF bytes and FF fill bytes are skipped, and each segment is stepped over by its
            // length.
            while (pos < d.Length - 1)
            {
                if ((d[pos] & 0xFF) != 0xFF) { pos++; continue; }
                int marker = d[pos + 1] & 0xFF;
                if (marker == 0xFF) { pos++; continue; }
                if (marker == 0xD8) { pos += 2; continue; }
                if (marker == 0xD9) break;

                int segLen = ((d[pos + 2] & 0xFF) << 8) | (d[pos + 3] & 0xFF);
                int p = pos + 4;
                int segEnd = pos + 2 + segLen;

                if (marker == 0xC0 || marker == 0xC1)
                {
                    // SOF fields after the length: precision, height, width, component count, then
                    // id, sampling nibbles and quantization table for each component.
                    imgH = ((d[p + 1] & 0xFF) << 8) | (d[p + 2] & 0xFF);
                    imgWFull = ((d[p + 3] & 0xFF) << 8) | (d[p + 4] & 0xFF);
                    int nComp = d[p + 5] & 0xFF;
                    // Only four-component frames are decoded.
                    if (nComp != 4) return false;
                    for (int i = 0; i < nComp; i++)
                    {
                        int at = p + 6 + i * 3;
                        comps.Add(new Comp
                        {
                            Id = d[at] & 0xFF,
                            SamplingH = (d[at + 1] >> 4) & 0xF,
                            SamplingV = d[at + 1] & 0xF,
                            QuantTable = d[at + 2] & 0xFF
                        });
                        var added = comps[comps.Count - 1];
                        // Factors outside 1-4 are rejected, which also keeps the blocks per MCU
                        // and the plane sizes bounded.
                        if (added.SamplingH < 1 || added.SamplingH > 4 || added.SamplingV < 1 || added.SamplingV > 4)
                            return false;
                    }
                }
                else if (marker == 0xC2 || marker == 0xC3 ||
                         (marker >= 0xC5 && marker <= 0xCB) || (marker >= 0xCD && marker <= 0xCF))
                {
                    // Progressive, lossless, hierarchical and arithmetic coding are
                    // not supported.
                    return false;
                }
                else if (marker == 0xEE && segLen >= 14
                         && d[p] == (byte)'A' && d[p + 1] == (byte)'d' && d[p + 2] == (byte)'o' && d[p + 3] == (byte)'b' && d[p + 4] == (byte)'e')
                {
                    // Any APP14 segment turns on inversion; the transform value is kept so that
                    // YCCK can be declined below.
                    adobeInvert = true;
                    adobeTransform = d[p + 11] & 0xFF;
                }
                else if (marker == 0xDB)
                {
                    int q = p;
                    while (q < segEnd)
                    {
                        // Pq 0 means 8-bit entries and 1 means 16-bit; the low nibble is the table
                        // id. Entries stay in zigzag order, the same order as the decoded
                        // coefficients.
                        int pq = (d[q] >> 4) & 0xF, id = d[q] & 0xF; q++;
                        var tbl = new int[64];
                        for (int k = 0; k < 64; k++)
                        {
                            tbl[k] = pq == 0 ? (d[q] & 0xFF) : ((d[q] & 0xFF) << 8) | (d[q + 1] & 0xFF);
                            q += pq == 0 ? 1 : 2;
                        }
                        qt[id] = tbl;
                    }
                }
                else if (marker == 0xC4)
                {
                    int q = p;
                    while (q < segEnd)
                    {
                        // Class 0 is DC and anything else is AC; th is the table id that SOS
                        // refers to.
                        int tc = (d[q] >> 4) & 0xF, th = d[q] & 0xF; q++;
                        var lens = new byte[17];
                        int total = 0;
                        for (int l = 1; l <= 16; l++) { lens[l] = d[q++]; total += lens[l]; }
                        var vals = new byte[total];
                        for (int i = 0; i < total; i++) vals[i] = d[q++];
                        var hf = HDec.Build(lens, vals);
                        if (tc == 0) htDc[th] = hf; else htAc[th] = hf;
                    }
                }
                else if (marker == 0xDD)
                {
                    // A nonzero restart interval declines the file.
                    restartInterval = ((d[p] & 0xFF) << 8) | (d[p + 1] & 0xFF);
                    if (restartInterval > 0)
                        return false;
                }
                else if (marker == 0xDA)
                {
                    // Each entry maps a component id to its SOF index and takes the DC and AC
                    // table ids from the two nibbles.
                    int nsc = d[p] & 0xFF;
                    for (int i = 0; i < nsc; i++)
                    {
                        int cid = d[p + 1 + i * 2] & 0xFF;
                        int tab = d[p + 2 + i * 2] & 0xFF;
                        int ci = 0;
                        for (int c = 0; c < comps.Count; c++) if (comps[c].Id == cid) ci = c;
                        scan.Add((ci, (tab >> 4) & 0xF, tab & 0xF));
                    }
                    // Ss, Se and Ah/Al follow the component list.
                    scanStart = p + 1 + nsc * 2 + 3;
                    // Locate the end of entropy-coded data (byte stuffing, RST
                    // markers, EOI terminator, or any other non-stuffed marker).
                    int sp = scanStart;
                    for (; sp < d.Length - 1; sp++)
                    {
                        if ((d[sp] & 0xFF) != 0xFF) continue;
                        int nxt = d[sp + 1] & 0xFF;
                        if (nxt == 0x00) { sp++; continue; }
                        if (nxt >= 0xD0 && nxt <= 0xD7) { sp++; continue; }
                        break;
                    }
                    // scanEnd is the FF of the terminating marker, or the last index if none was
                    // found.
                    scanEnd = sp;
                    // Later scans are not read.
                    break;
                }

                pos = segEnd;
            }

            // Only the first scan is decoded, so components coded in later scans would stay blank.
            if (imgWFull == 0 || imgH == 0 || comps.Count != 4 || scanStart < 0 || scan.Count != comps.Count) return false;
            // YCCK (transform 2) is declined.
            if (adobeTransform == 2) return false;

            int hmax = 1, vmax = 1;
            foreach (var c in comps)
            {
                if (c.SamplingH > hmax) hmax = c.SamplingH;
                if (c.SamplingV > vmax) vmax = c.SamplingV;
            }
            // The MCU grid is rounded up: 100x50 pixels with hmax = vmax = 2 gives 7x4 MCUs.
            int mcusX = (imgWFull + 8 * hmax - 1) / (8 * hmax);
            int mcusY = (imgH + 8 * vmax - 1) / (8 * vmax);

            // Every block takes at least two coded bits (DC and first AC symbol),
            // so the scan data bounds how many blocks the image can hold.
            long blocksPerMcu = 0;
            foreach (var c in comps)
                blocksPerMcu += c.SamplingH * c.SamplingV;
            // Example: with every factor 1, 100x50 pixels make 13x7 MCUs of 4 blocks each, which
            // need at least 728 bits, so fewer than 91 bytes of coded data is rejected.
            if ((long)mcusX * mcusY * blocksPerMcu * 2 > (long)(scanEnd - scanStart) * 8) return false;

            foreach (var c in comps)
            {
                // Planes cover whole MCUs, so block writes need no clipping. For a 100-pixel width
                // with hmax 2, a component with H 1 gets 7 x 1 x 8 = 56 samples per row.
                c.PlaneWidth = mcusX * c.SamplingH * 8;
                c.PlaneHeight = mcusY * c.SamplingV * 8;
                c.Plane = new double[c.PlaneWidth * c.PlaneHeight];
            }

            var br = new BitR(d, scanStart, scanEnd);
            var coef = new double[64];
            var deq = new double[64];
            var pix = new double[64];
            int mcuCount = 0;
            for (int my = 0; my < mcusY; my++)
            {
                for (int mx = 0; mx < mcusX; mx++)
                {
                    if (restartInterval > 0 && mcuCount > 0 && mcuCount % restartInterval == 0)
                    {
                        br.Align();
                        foreach (var c in comps) c.Pred = 0;
                    }
                    // Components are decoded in scan order, and each contributes SamplingH x
                    // SamplingV blocks per MCU, row by row.
                    foreach (var (ci, dcId, acId) in scan)
                    {
                        var c = comps[ci];
                        for (int by = 0; by < c.SamplingV; by++)
                        {
                            for (int bx = 0; bx < c.SamplingH; bx++)
                            {
                                // Coefficients that the run-length code leaves unset must be zero.
                                Array.Clear(coef, 0, 64);
                                int t = Decode(br, htDc[dcId]);
                                // The DC symbol t is the bit size of the difference; t = 0 means
                                // no change from the predictor.
                                int diff = t != 0 ? Extend(br.Bits(t), t) : 0;
                                c.Pred += diff;
                                coef[0] = c.Pred;

                                int k = 1;
                                while (k < 64)
                                {
                                    int rs = Decode(br, htAc[acId]);
                                    int run = rs >> 4, size = rs & 0xF;
                                    if (size == 0)
                                    {
                                        // 0x00 is EOB; 0xF0 skips sixteen zeros.
                                        if (run != 15) break; // EOB
                                        k += 16;
                                    }
                                    else
                                    {
                                        k += run;
                                        // A run that would go past the last coefficient ends the
                                        // block instead of writing out of range.
                                        if (k > 63) break;
                                        coef[k] = Extend(br.Bits(size), size);
                                        k++;
                                    }
                                }

                                var q = qt[c.QuantTable];
                                Array.Clear(deq, 0, 64);
                                // coef and q are both in zigzag order, so they multiply index by
                                // index before ZZ moves each product to its row-major place.
                                for (int i = 0; i < 64; i++)
                                    deq[ZZ[i]] = coef[i] * q[i];
                                Idct8x8(deq, pix);

                                // Block origin in the plane: with V 2, the second block row of MCU
                                // row 3 starts at (3 x 2 + 1) x 8 = 56.
                                int py = (my * c.SamplingV + by) * 8;
                                int px = (mx * c.SamplingH + bx) * 8;
                                for (int yy = 0; yy < 8; yy++)
                                {
                                    // Adding 128 undoes the level shift of 8-bit JPEG samples.
                                    int row = (py + yy) * c.PlaneWidth + px;
                                    for (int xx = 0; xx < 8; xx++)
                                        c.Plane[row + xx] = pix[yy * 8 + xx] + 128.0;
                                }
                            }
                        }
                    }
                    mcuCount++;
                }
            }

            gray = new byte[imgWFull * imgH];
            // Components are taken in SOF order as C, M, Y and K.
            Comp cC = comps[0], cM = comps[1], cY = comps[2], cK = comps[3];
            for (int y = 0; y < imgH; y++)
            {
                for (int x = 0; x < imgWFull; x++)
                {
                    double cyan = Sample(cC, x, y, hmax, vmax);
                    double magenta = Sample(cM, x, y, hmax, vmax);
                    double yellow = Sample(cY, x, y, hmax, vmax);
                    double black = Sample(cK, x, y, hmax, vmax);
                    // When APP14 is present, samples are read as inverted ink amounts.
                    if (adobeInvert)
                    {
                        cyan = 255.0 - cyan;
                        magenta = 255.0 - magenta;
                        yellow = 255.0 - yellow;
                        black = 255.0 - black;
                    }
                    // Each ink reduces its own channel and black scales all three: C = M = Y = 0
                    // and K = 128 give r = g = b = 255 x 127 / 255 = 127.
                    double r = (255.0 - cyan) * (255.0 - black) / 255.0;
                    double g = (255.0 - magenta) * (255.0 - black) / 255.0;
                    double b = (255.0 - yellow) * (255.0 - black) / 255.0;
                    // Rec. 709 luma weights sum to 1 and the result is rounded by adding 0.5, so
                    // the example above gives 127.
                    int lum = (int)(0.2126 * r + 0.7152 * g + 0.0722 * b + 0.5);
                    gray[y * imgWFull + x] = (byte)(lum < 0 ? 0 : (lum > 255 ? 255 : lum));
                }
            }
            width = imgWFull;
            height = imgH;
            return true;
        }

        /// <summary>
        /// Nearest-sample upsampling: for a component with H 1 under hmax 2, x = 99 maps to column
        /// 49.
        /// </summary>
        private static double Sample(Comp c, int x, int y, int Hmax, int Vmax)
        {
            int cx = x * c.SamplingH / Hmax;
            int cy = y * c.SamplingV / Vmax;
            if (cx >= c.PlaneWidth) cx = c.PlaneWidth - 1;
            if (cy >= c.PlaneHeight) cy = c.PlaneHeight - 1;
            double v = c.Plane[cy * c.PlaneWidth + cx];
            // IDCT output can fall outside 0-255, so it is clamped before the color conversion.
            return v < 0.0 ? 0.0 : (v > 255.0 ? 255.0 : v);
        }
    }
}
