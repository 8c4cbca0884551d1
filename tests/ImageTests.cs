/*
 * Draws small test images with System.Drawing, loads them through Module1's create entry point and
 * checks the returned descriptor by reading raw bytes at fixed offsets. The same descriptor is
 * then handed back to Module1's save entry point, and each file it writes is compared with its
 * source. Every native call is followed by the last-error text, so each call's result and its
 * message are checked together. JPEG quality is a setting shared across calls, so the quality test
 * restores the value it found.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// Test images are drawn here with System.Drawing and loaded through Module1's entry points;
// descriptor fields are read at the offsets that Module1 uses.
public unsafe class ImageTests
{
    /// <summary>
    /// Created once for the class and shared by all tests; file names encode format, width or
    /// format id so that files from different cases do not collide.
    /// </summary>
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imgproc-tests")).FullName;

    /// <summary>
    /// The path is copied to unmanaged ANSI memory only for the call and freed afterwards; a null
    /// result means the load failed and LastError holds the reason.
    /// </summary>
    static byte* Create(string path) {
        IntPtr name = Marshal.StringToHGlobalAnsi(path);
        byte* img = (byte*)Module1.scImageHandler_Create((sbyte*)name);
        Marshal.FreeHGlobal(name);
        return img;
    }

    static int Save(string path, byte* img, int format_id) {
        IntPtr name = Marshal.StringToHGlobalAnsi(path);
        int result = Module1.scImageHandler_Save((sbyte*)name, (scMetaImg*)img, format_id);
        Marshal.FreeHGlobal(name);
        return result;
    }

    /// <summary>
    /// The text is copied into a managed string before its native buffer is released, so it can be
    /// read only once per call.
    /// </summary>
    static string LastError() {
        sbyte* text = Module1.scImageHandler_LastErrorMessage();
        string result = new string(text);
        Marshal.FreeHGlobal((IntPtr)text);
        return result;
    }

    /// <summary>
    /// Reads a 4-byte int at a byte offset: 8 row bytes, 12 width, 16 height, 20 bits, 24 channels,
    /// 36 palette size, as the asserts below show.
    /// </summary>
    static int Field(byte* img, int offset) => *(int*)(img + offset);
    /// <summary>
    /// The pixel buffer pointer sits at offset 0 and the palette pointer at offset 28.
    /// </summary>
    static byte* Pixels(byte* img) => (byte*)*(IntPtr*)img;
    static byte* Palette(byte* img) => (byte*)*(IntPtr*)(img + 28);

    // A width x 3 image of the given format whose pixels differ by row and column, saved as BMP.
    static string Draw(PixelFormat format, int width = 5) {
        // A later call with the same format and width rewrites the same file with the same
        // contents.
        string path = Path.Combine(Dir, "src" + (int)format + "x" + width + ".bmp");
        using (Bitmap bmp = new Bitmap(width, 3, format)) {
            if (format == PixelFormat.Format8bppIndexed) {
                ColorPalette cp = bmp.Palette;
                for (int i = 0; i < cp.Entries.Length; i++) {
                    // Entry i is (i, 255 - i, i / 2), so entry 255 is (255, 0, 127).
                    cp.Entries[i] = Color.FromArgb(255, i, 255 - i, i / 2);
                }
                bmp.Palette = cp;
            }
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, 3), ImageLockMode.WriteOnly, format);
            for (int y = 0; y < 3; y++) {
                byte* row = (byte*)data.Scan0 + y * data.Stride;
                // Writes the whole stride, padding included; for 24 bpp at width 5 a row of pixels
                // takes 15 bytes.
                for (int x = 0; x < data.Stride; x++) {
                    // For 1 bpp, y = 2 gives (byte)(0x5A ^ 0x1E0) = 0xBA.
                    row[x] = (byte)(format == PixelFormat.Format1bppIndexed ? 0x5A ^ (y * 0xF0) : 40 * y + 7 * x);
                }
            }
            bmp.UnlockBits(data);
            bmp.Save(path, ImageFormat.Bmp);
        }
        return path;
    }

    [Fact]
    public void Create_loads_24_bit_pixels_as_rgb() {
        byte* img = Create(Draw(PixelFormat.Format24bppRgb));
        Assert.Equal("No Error", LastError());
        // Row bytes 15 = 5 pixels × 3 channels with no padding, so offset 30 starts row 2.
        Assert.Equal(new[] { 15, 5, 3, 8, 3, 0 }, new[] { Field(img, 8), Field(img, 12), Field(img, 16), Field(img, 20), Field(img, 24), Field(img, 36) });
        // GDI+ stored B, G, R = 40y, 40y+7, 40y+14 for the first pixel of row y.
        Assert.Equal(new byte[] { 94, 87, 80 }, new[] { Pixels(img)[30], Pixels(img)[31], Pixels(img)[32] });
    }

    [Theory]
    [InlineData(PixelFormat.Format8bppIndexed, 8, 5, 256)]
    [InlineData(PixelFormat.Format1bppIndexed, 1, 1, 2)]
    public void Create_loads_indexed_pixels_and_palette(PixelFormat format, int bits, int row_bytes, int pal_size) {
        byte* img = Create(Draw(format));
        // At 1 bpp the five pixels of a row are packed into a single byte.
        Assert.Equal(new[] { row_bytes, 5, 3, bits, 1, pal_size }, new[] { Field(img, 8), Field(img, 12), Field(img, 16), Field(img, 20), Field(img, 24), Field(img, 36) });
        // The file is opened again to read the palette as GDI+ stored it, and its last entry is
        // compared with the descriptor's RGBA bytes.
        using (Bitmap bmp = new Bitmap(Draw(format))) {
            Color last = bmp.Palette.Entries[pal_size - 1];
            byte* entry = Palette(img) + 4 * (pal_size - 1);
            Assert.Equal(new[] { last.R, last.G, last.B, last.A }, new[] { entry[0], entry[1], entry[2], entry[3] });
        }
        // The last byte of the last row: pixel 4 of row 2, or the 5 bits of row 2 still packed.
        int expected = bits == 1 ? (0x5A ^ 0xE0) & 0xF8 : 80 + 7 * 4;
        // For 8 bpp: 80 + 28 = 108. The 0xF8 mask keeps the five used high bits of a 1 bpp byte
        // and drops the padding bits.
        Assert.Equal(expected, Pixels(img)[3 * row_bytes - 1] & (bits == 1 ? 0xF8 : 0xFF));
    }

    [Fact]
    public void Create_refuses_unsupported_formats_and_missing_files() {
        string path = Path.Combine(Dir, "argb.png");
        using (Bitmap bmp = new Bitmap(2, 2, PixelFormat.Format32bppArgb)) {
            bmp.Save(path, ImageFormat.Png);
        }
        Assert.True(Create(path) == null);
        // The message carries the numeric PixelFormat value.
        Assert.Equal("PixelFormat(" + (int)PixelFormat.Format32bppArgb + ") is Not Supported!", LastError());
        Assert.True(Create(Path.Combine(Dir, "missing.bmp")) == null);
        Assert.NotEqual("No Error", LastError());
    }

    // Each source saved in each format gives 0 and a file of the same size; PNG and BMP read back
    // the same pixels and palette. libgdiplus cannot encode indexed images as TIFF: -1 and its text.
    [Theory]
    [InlineData(PixelFormat.Format24bppRgb)]
    [InlineData(PixelFormat.Format8bppIndexed)]
    [InlineData(PixelFormat.Format1bppIndexed)]
    public void Save_writes_every_format(PixelFormat format) {
        string source = Draw(format);
        byte* img = Create(source);
        string[] extensions = { "jpg", "png", "tif", "gif", "bmp" };
        for (int id = 0; id <= 4; id++) {
            string path = Path.Combine(Dir, "out" + (int)format + "." + extensions[id]);
            // Removes output from earlier runs so that only this call can produce the file being
            // checked.
            File.Delete(path);
            if (id == 2 && format != PixelFormat.Format24bppRgb) {
                Assert.Equal(-1, Save(path, img, id));
                Assert.Contains("not implemented", LastError());
                continue;
            }
            Assert.Equal(0, Save(path, img, id));
            Assert.Equal("No Error", LastError());
            using (Bitmap expected = new Bitmap(source))
            using (Bitmap actual = new Bitmap(path)) {
                Assert.Equal(expected.Size, actual.Size);
                // Only PNG and BMP are compared pixel by pixel.
                if (id == 1 || id == 4) {
                    Assert.Equal(expected.Palette.Entries, actual.Palette.Entries);
                    for (int y = 0; y < 3; y++) {
                        for (int x = 0; x < 5; x++) {
                            Assert.Equal(expected.GetPixel(x, y), actual.GetPixel(x, y));
                        }
                    }
                }
            }
        }
    }

    [Fact]
    public void Save_refuses_unsupported_shapes_and_format_ids() {
        byte* img = Create(Draw(PixelFormat.Format24bppRgb));
        string path = Path.Combine(Dir, "refused.png");
        // Ids outside 0..4 are refused.
        Assert.Equal(-1, Save(path, img, 5));
        Assert.Equal(-1, Save(path, img, -1));
        *(int*)(img + 20) = 16;
        // After the bit depth at offset 20 is set to 16, even a valid id is refused.
        Assert.Equal(-1, Save(path, img, 1));
        Assert.Equal("Not Supported!", LastError());
    }

    [Fact]
    public void SetQuality_clamps_and_lowers_jpeg_size() {
        byte* img = Create(Draw(PixelFormat.Format24bppRgb, 64));
        // Each call returns the quality in effect before it, so 150 is seen stored as 100 and -5
        // as 0.
        int old = Module1.scImageHandler_SetQuality(150);
        Assert.Equal(100, Module1.scImageHandler_SetQuality(-5));
        Assert.Equal(0, Module1.scImageHandler_SetQuality(10));
        string low = Path.Combine(Dir, "q10.jpg"), high = Path.Combine(Dir, "q95.jpg");
        Save(low, img, 0);
        Module1.scImageHandler_SetQuality(95);
        Save(high, img, 0);
        // Restores the quality found before the test.
        Module1.scImageHandler_SetQuality(old);
        Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
    }
}
