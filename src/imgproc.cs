/*
 * Moves images between files and a 40-byte unmanaged descriptor that is read and written by raw
 * offsets. LoadMetaImg, reached through scImageHandler_Create, decodes a file with System.Drawing,
 * records size, depth and palette, and copies the rows into a newly allocated pixel buffer.
 * scImageHandler_Save checks the depth and passes the descriptor to SaveBitmap. SaveBitmap builds
 * a matching Bitmap, restores its palette, copies the rows back through CopyPixels and CopyRows,
 * and encodes the result in one of five formats. Results come back as 0, -1 or a null pointer,
 * while the message text and the JPEG quality live in myGlobal's static fields, which every call
 * shares.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

#pragma warning disable 1591

unsafe internal partial class Module1
{
    /// <summary>
    /// The image routines in this class never read or write these statics; FixedAddressValueType
    /// keeps each one at a single fixed address for the lifetime of the application domain.
    /// </summary>
    [FixedAddressValueTypeAttribute]
    internal static CrtImplementationDetails.Progress s_dynamic_init_kind_of_offset_below_threshold;

    [FixedAddressValueTypeAttribute]
    internal static int s_pad_file_at_bind_or_edit_section_restriction;

    [FixedAddressValueTypeAttribute]
    internal static CrtImplementationDetails.Progress s_dynamic_initialization_progress;

    [FixedAddressValueTypeAttribute]
    internal static int s_ilnotfound_or_sorted_items_not_matching_unsorted;

    [FixedAddressValueTypeAttribute]
    internal static CrtImplementationDetails.Progress s_execution_progress_of_dynamic_initialization;

    [FixedAddressValueTypeAttribute]
    internal static bool s_platform_uses_cur_drive_letter_env_vars;

    [FixedAddressValueTypeAttribute]
    internal static CrtImplementationDetails.Progress s_dynamic_force_inline_attr_may_not_validly_restrict;

    [FixedAddressValueTypeAttribute]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    [FixedAddressValueTypeAttribute]
    internal unsafe static void* s_max_sections;

    [FixedAddressValueTypeAttribute]
    internal static int s_cpp_overload_conflicts_with_script_method;

    [FixedAddressValueTypeAttribute]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueTypeAttribute]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [System.Security.SecurityCritical()]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SecurityCritical()]
    [SuppressUnmanagedCodeSecurityAttribute()]
    [ReliabilityContractAttribute(Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern int __CxxQueryExceptionSize();

    [MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* newArray(uint p0);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static unsafe void delete(void* p0) => Marshal.FreeHGlobal((IntPtr)p0);

    /// <summary>
    /// Allocates p0 bytes on the HGlobal heap; that memory is not zeroed, which is why NewMetaImg
    /// runs InitMetaImg on each new descriptor.
    /// </summary>
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static unsafe void* @new(uint p0) => (void*)Marshal.AllocHGlobal((IntPtr)p0);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void deleteArray(void* p0, uint p1);

    [MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void deleteArray(void* p0);

    [MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void _cexit();

    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void Sleep(uint p0);

    [DllImport("msvcrt.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void abort();

    [MethodImplAttribute(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __security_init_cookie();

    [DllImport("msvcrt.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void terminate();

    [DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImplAttribute(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Allocates 40 bytes for the descriptor and runs InitMetaImg on it; if InitMetaImg throws, the
    /// finally block frees the memory so nothing leaks, and a null allocation returns null.
    /// </summary>
    internal unsafe static scMetaImg* NewMetaImg() {
        // 40 matches the declared size of scMetaImg, so every offset read later, up to the 4-byte
        // palette count at 36, lies inside this block.
        scMetaImg* par_ptr = (scMetaImg*)@new(40u);
        bool initialized = false;
        scMetaImg* result;
        try {
            if (par_ptr != null) {
                result = InitMetaImg(par_ptr);
            } else {
                result = null;
            }
            initialized = true;
        }
        finally {
            if (!initialized) {
                delete(par_ptr);
            }
        }
        return result;
    }
    /// <summary>
    /// Linear scan of the installed GDI+ encoders by exact MIME string; returns null when no
    /// encoder matches.
    /// </summary>
    internal static ImageCodecInfo GetEncoderInfo(string mimeType) {
        foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) {
            if (codec.MimeType == mimeType) {
                return codec;
            }
        }
        return null;
    }
    /// <summary>
    /// color_format is channels times bits per channel, so 1, 4 and 8 pick the indexed formats and
    /// every other value gives 24-bit RGB; for example, 3 channels at 8 bits gives 24.
    /// </summary>
    internal static Bitmap CreateBitmap(int width, int height, int color_format) {
        if (color_format == 1) {
            return new Bitmap(width, height, PixelFormat.Format1bppIndexed);
        } else if (color_format == 4) {
            return new Bitmap(width, height, PixelFormat.Format4bppIndexed);
        } else if (color_format == 8) {
            return new Bitmap(width, height, PixelFormat.Format8bppIndexed);
        } else { // 24bit
            return new Bitmap(width, height, PixelFormat.Format24bppRgb);
        }
    }
    internal unsafe static void SetBitmapPalette(scMetaImg* p_meta_img, Bitmap bmp) {
        // The count at offset 36 is read as the number of palette entries and the table pointer
        // sits at offset 28; entries are 4 bytes each, so a count of 256 walks 1024 bytes. The
        // count must not exceed the bitmap's own palette length or Entries[i] throws.
        if (*(int*)((nint)p_meta_img + 36) > 0) {
            // Bitmap.Palette hands back a copy, so entries changed on cp only take effect once cp
            // is assigned back to bmp.Palette after the loop.
            ColorPalette cp = bmp.Palette;
            SC_METAIMG_PALETTE* pal = (SC_METAIMG_PALETTE*)*(nint*)((nint)p_meta_img + 28);
            int count = *(int*)((nint)p_meta_img + 36);
            for (int i = 0; i < count; i++) {
                byte* entry = (byte*)pal;
                // Entry bytes sit in memory as R, G, B, A, while FromArgb takes alpha first, so
                // byte 3 is passed first.
                cp.Entries[i] = Color.FromArgb(entry[3], entry[0], entry[1], entry[2]);
                pal = (SC_METAIMG_PALETTE*)((nint)pal + 4);
            }
            bmp.Palette = cp;
        }
    }
    /// <summary>
    /// Returns 0 once the file is written, or -1 in two cases: when img_format_id is outside 0..4,
    /// with the error text left unchanged, or when any step throws, with the error text set to the
    /// exception message.
    /// </summary>
    internal unsafe static int SaveBitmap(sbyte* img_filename, scMetaImg* p_meta_img, int img_format_id) {
        Bitmap bmp = null;
        Rectangle rect;
        BitmapData img_data = null;
        ImageFormat img_format = null;
        ImageFormat[] img_formats;
        int result = -1;

        if (img_format_id >= 0 && img_format_id <= 4) {
            string filename;
            try {

                filename = null;
                bmp = null;
                rect = default(Rectangle);
                img_data = null;
                img_format = null;
                int save_via_memory = 1;
                // The array order fixes the public format ids: 0 JPEG, 1 PNG, 2 TIFF, 3 GIF, 4
                // BMP.
                img_formats = new ImageFormat[5];
                img_formats[0] = ImageFormat.Jpeg;
                img_formats[1] = ImageFormat.Png;
                img_formats[2] = ImageFormat.Tiff;
                img_formats[3] = ImageFormat.Gif;
                img_formats[4] = ImageFormat.Bmp;

                // Width, height and bits per channel come from offsets 12, 16 and 20, and offset
                // 24 holds the channel count; a 3-channel, 8-bit image therefore yields
                // color_format 24.
                int width = *(int*)((nint)p_meta_img + 12);
                int height = *(int*)((nint)p_meta_img + 16);
                int bit = *(int*)((nint)p_meta_img + 20);
                int color_format = *(int*)((nint)p_meta_img + 24) * bit;

                bmp = CreateBitmap(width, height, color_format);
                // Does nothing when the palette count at offset 36 is zero, so the bitmap keeps
                // its default palette in that case.
                SetBitmapPalette(p_meta_img, bmp);

                rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

                // The pixel buffer stays locked while the copy routines write through Scan0; it is
                // unlocked before saving, so the encoder sees the copied pixels.
                img_data = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

                byte* scan0 = (byte*)img_data.Scan0;

                img_format = img_formats[img_format_id];
                // Only depths 8, 24 and 1 copy pixels here; through scImageHandler_Save no other
                // depth reaches this point.
                switch (color_format) {
                    case 8:
                    case 24:
                        result = CopyPixels(scan0, p_meta_img);
                        break;
                    case 1:
                        result = CopyOneBitPixels(scan0, p_meta_img);
                        break;
                }
                bmp.UnlockBits(img_data);

                filename = new string(img_filename);
                if (save_via_memory == 0) {
                    bmp.Save(filename, img_format);
                } else {
                    // The image is encoded into memory first, and the whole byte array is then
                    // written with File.WriteAllBytes, which creates or overwrites the target
                    // file.
                    MemoryStream ms = new MemoryStream();
                    if (img_format_id == 0) {
                        // Quality comes from myGlobal.q_value, which is 75 unless
                        // scImageHandler_SetQuality changed it; because that field is a long, the
                        // Int64 overload of EncoderParameter is used.
                        EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, myGlobal.q_value);
                        EncoderParameters encoderParams = new EncoderParameters(1);
                        encoderParams.Param[0] = encoderParam;
                        ImageCodecInfo encoder = GetEncoderInfo("image/jpeg");
                        bmp.Save(ms, encoder, encoderParams);
                    } else {
                        bmp.Save(ms, img_format);
                    }
                    File.WriteAllBytes(filename, ms.ToArray());
                }

                myGlobal.str_error = "No Error";
                result = 0;
            }
            catch (Exception exp) {
                result = -1;
                myGlobal.str_error = exp.Message;
            }
            finally {
                // Runs on success and on failure; the null check covers exceptions thrown before
                // CreateBitmap returned.
                bmp?.Dispose();
            }
        }
        return result;
    }
    /// <summary>
    /// Writes each of the bitmap's palette entries into the table whose pointer is at offset 28, as
    /// R, G, B, A bytes, 4 per entry. The table must already hold Entries.Length times 4 bytes, as
    /// LoadMetaImg allocates it before calling here.
    /// </summary>
    internal unsafe static void GetBitmapPalette(Bitmap bmp, scMetaImg* p_meta_img) {
        int count = bmp.Palette.Entries.Length;
        if (count != 0) {
            SC_METAIMG_PALETTE* ptr = (SC_METAIMG_PALETTE*)*(nint*)((nint)p_meta_img + 28);
            for (int i = 0; i < count; i++) {
                *(byte*)((nint)ptr + 2) = bmp.Palette.Entries[i].B;
                *(byte*)((nint)ptr + 1) = bmp.Palette.Entries[i].G;
                *(byte*)ptr = bmp.Palette.Entries[i].R;
                *(byte*)((nint)ptr + 3) = bmp.Palette.Entries[i].A;
                ptr = (SC_METAIMG_PALETTE*)((nint)ptr + 4);
            }
        }
    }
    /// <summary>
    /// Fills all five outputs on every path. Unsupported formats still report 3 channels of 8 bits,
    /// but return -1 and put the format's numeric value in the error text.
    /// </summary>
    internal unsafe static int GetBitmapInfo(Bitmap bmp, int* channel, int* width, int* height, int* bit, int* pal_size) {
        int result = 0;
        *width = bmp.Width;
        *height = bmp.Height;
        *pal_size = bmp.Palette.Entries.Length;
        switch (bmp.PixelFormat) {
            case PixelFormat.Format8bppIndexed:
                *channel = 1;
                *bit = 8;
                break;
            case PixelFormat.Format24bppRgb:
                *channel = 3;
                *bit = 8;
                break;
            case PixelFormat.Format1bppIndexed:
                *channel = 1;
                *bit = 1;
                break;
            default:
                *channel = 3;
                *bit = 8;
                result = -1;
                myGlobal.str_error = "PixelFormat(" + Convert.ToInt32(bmp.PixelFormat) + ") is Not Supported!";
                break;

            // Case order in a C# switch does not matter, so this label is matched even though it
            // follows default; 48-bit RGB is reported as 3 channels of 16 bits.
            case PixelFormat.Format48bppRgb:
                *channel = 3;
                *bit = 16;
                break;
        }
        return result;
    }
    /// <summary>
    /// Each call makes a new ANSI copy of the last error text in HGlobal memory, and the caller
    /// releases it with Marshal.FreeHGlobal.
    /// </summary>
    internal unsafe static sbyte* scImageHandler_LastErrorMessage() {
        return (sbyte*)Marshal.StringToHGlobalAnsi(myGlobal.str_error).ToPointer();
    }
    /// <summary>
    /// Clamps the value to 0..100 and returns the value in effect before the call; for example,
    /// passing 150 stores 100 and, starting from the default, returns 75.
    /// </summary>
    internal static int scImageHandler_SetQuality(int quality) {
        int previous = (int)myGlobal.q_value;
        if (quality < 0) {
            myGlobal.q_value = 0L;
        } else if (quality > 100) {
            myGlobal.q_value = 100L;
        } else {
            myGlobal.q_value = quality;
        }
        return previous;
    }
    /// <summary>
    /// Accepts only depths 1, 8 and 24, computed as channels at 24 times bits at 20. A 4-bit or
    /// 48-bit descriptor returns -1 with "Not Supported!" and no file is touched.
    /// </summary>
    internal unsafe static int scImageHandler_Save(sbyte* img_filename, scMetaImg* p_meta_img, int img_format_id) {
        int result = -1;
        int color_format = *(int*)((nint)p_meta_img + 24) * *(int*)((nint)p_meta_img + 20);
        switch (color_format) {
            default:
                myGlobal.str_error = "Not Supported!";
                break;
            case 1:
            case 8:
            case 24:
                result = SaveBitmap(img_filename, p_meta_img, img_format_id);
                break;
        }
        return result;
    }
    /// <summary>
    /// Returns the descriptor as an untyped pointer, or null on failure, with the reason in the
    /// last-error text.
    /// </summary>
    internal unsafe static void* scImageHandler_Create(sbyte* img_filename) {
        return LoadMetaImg(img_filename);
    }
    /// <summary>
    /// Sets a fresh descriptor to empty, with null pixel and palette pointers and zero fields.
    /// </summary>
    internal unsafe static scMetaImg* InitMetaImg(scMetaImg* p_meta_img) {
        for (int i = 0; i < 40; i++) {
            *(byte*)((nint)p_meta_img + i) = 0;
        }
        return p_meta_img;
    }
    /// <summary>
    /// Loads the file into a new descriptor, rows top to bottom at the bytes per row stored at
    /// offset 8; returns null with the error text set when the file or its format fails.
    /// </summary>
    internal unsafe static scMetaImg* LoadMetaImg(sbyte* img_filename) {
        try {
            // The using block disposes the decoded Bitmap on every exit, including the early
            // return for an unsupported format.
            using (Bitmap bmp = new Bitmap(new string(img_filename))) {
                scMetaImg* p_meta_img = NewMetaImg();
                int channel, width, height, bit, pal_size;
                if (GetBitmapInfo(bmp, &channel, &width, &height, &bit, &pal_size) == -1) {
                    // Only the 40-byte descriptor has been allocated at this point, so freeing it
                    // releases everything; the error text was already set by GetBitmapInfo.
                    delete(p_meta_img);
                    return null;
                }
                // Rows are packed to whole bytes with no further alignment. For example, width 10
                // at 3 channels of 8 bits gives (240+7)/8 = 30 bytes, and width 10 at 1 bit gives
                // (10+7)/8 = 2 bytes.
                int row_bytes = (width * channel * bit + 7) / 8;
                *(int*)((nint)p_meta_img + 8) = row_bytes;
                *(int*)((nint)p_meta_img + 12) = width;
                *(int*)((nint)p_meta_img + 16) = height;
                *(int*)((nint)p_meta_img + 20) = bit;
                *(int*)((nint)p_meta_img + 24) = channel;
                *(nint*)((nint)p_meta_img + 28) = (nint)@new((uint)(pal_size * 4));
                *(int*)((nint)p_meta_img + 36) = pal_size;
                // Has to follow the palette allocation above, because it writes through the
                // pointer stored at offset 28.
                GetBitmapPalette(bmp, p_meta_img);
                *(nint*)p_meta_img = (nint)@new((uint)(row_bytes * height));
                // The source stride is GDI+'s padded row length, while the descriptor uses the
                // packed row_bytes as its stride; channel times bit is passed on so CopyRows can
                // swap bytes for 24-bit pixels.
                BitmapData img_data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
                CopyRows((byte*)img_data.Scan0, img_data.Stride, (byte*)*(nint*)p_meta_img, row_bytes, row_bytes, height, channel * bit);
                bmp.UnlockBits(img_data);
                myGlobal.str_error = "No Error";
                return p_meta_img;
            }
        }
        catch (Exception exp) {
            myGlobal.str_error = exp.Message;
            return null;
        }
    }
    /// <summary>
    /// Copies the descriptor's rows into Scan0 at the bitmap's 4-byte aligned stride.
    /// </summary>
    internal unsafe static int CopyPixels(byte* scan0, scMetaImg* p_meta_img) {
        int width = *(int*)((nint)p_meta_img + 12);
        int color_format = *(int*)((nint)p_meta_img + 24) * *(int*)((nint)p_meta_img + 20);
        // The destination stride rounds each row up to a multiple of 4 bytes. For example, width
        // 10 at 24 bits copies 30 bytes into a 32-byte stride, and width 10 at 1 bit copies 2
        // bytes into a 4-byte stride; the source stride is read from offset 8.
        CopyRows((byte*)*(nint*)p_meta_img, *(int*)((nint)p_meta_img + 8), scan0, (width * color_format + 31) / 32 * 4, (width * color_format + 7) / 8, *(int*)((nint)p_meta_img + 16), color_format);
        return 0;
    }
    /// <summary>
    /// 1-bit rows stay packed as they are, eight pixels a byte, so the row copy of CopyPixels serves.
    /// </summary>
    internal unsafe static int CopyOneBitPixels(byte* scan0, scMetaImg* p_meta_img) {
        return CopyPixels(scan0, p_meta_img);
    }
    /// <summary>
    /// Copies row_bytes of each row; 24-bit pixels swap their first and third bytes, since the
    /// descriptor holds R, G, B and GDI+ holds B, G, R.
    /// </summary>
    internal unsafe static void CopyRows(byte* src, int src_stride, byte* dst, int dst_stride, int row_bytes, int height, int color_format) {
        // Each row offset is computed as nint, so y times the stride is evaluated at pointer width
        // rather than in int.
        for (int y = 0; y < height; y++) {
            byte* s = src + (nint)y * src_stride;
            byte* d = dst + (nint)y * dst_stride;
            for (int x = 0; x < row_bytes; x++) {
                d[x] = s[x];
            }
            // The swap runs after the plain copy and reads from s, so each pixel keeps its middle
            // byte and trades its outer two; source bytes 10, 20, 30 land as 30, 20, 10. Trailing
            // bytes that do not form a full triple stay as copied.
            if (color_format == 24) {
                for (int x = 0; x + 2 < row_bytes; x += 3) {
                    d[x] = s[x + 2];
                    d[x + 2] = s[x];
                }
            }
        }
    }
}

/// <summary>
/// Has no declared fields; code reaches its 40 bytes by offset: pixel pointer at 0, bytes per row
/// at 8, width at 12, height at 16, bits per channel at 20, channels at 24, palette pointer at 28
/// and palette count at 36.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct scMetaImg {
}

/// <summary>
/// One 4-byte palette entry, read and written as R, G, B, A in that byte order.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SC_METAIMG_PALETTE {
}

internal struct _EXCEPTION_POINTERS {
}

/// <summary>
/// Process-wide state shared by every call in Module1: the last error text and the JPEG quality.
/// The static constructor sets them to "No Error" and 75 before first use.
/// </summary>
internal class myGlobal
{
    public static string str_error;
    public static long q_value;
    static myGlobal()
    {
        myGlobal.str_error = "No Error";
        myGlobal.q_value = 75L;
    }
}

namespace CrtImplementationDetails {
    internal enum Progress {
    }

    /// <summary>
    /// Exception type with a message constructor, a message-and-inner-exception constructor and the
    /// protected serialization constructor; Nested is a fixed message string.
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : System.Exception {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) {

        }

        public ModuleLoadException(string message) : base(message) {
        }
    }
}

#pragma warning restore 1591
