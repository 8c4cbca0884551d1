using System;
using System.IO;
using System.Runtime.InteropServices;

// Loads the image named first on the command line and saves it into the folder named second
// once for each format id: 0 JPEG, 1 PNG, 2 TIFF, 3 GIF, 4 BMP.
unsafe static class Program
{
    static string LastError() {
        sbyte* text = Module1.scImageHandler_LastErrorMessage();
        string result = new string(text);
        Marshal.FreeHGlobal((IntPtr)text);
        return result;
    }

    static int Main(string[] args) {
        IntPtr name = Marshal.StringToHGlobalAnsi(args[0]);
        byte* img = (byte*)Module1.scImageHandler_Create((sbyte*)name);
        Marshal.FreeHGlobal(name);
        if (img == null) {
            Console.WriteLine(LastError());
            return 1;
        }
        Console.WriteLine("width " + *(int*)(img + 12) + ", height " + *(int*)(img + 16) + ", channels " + *(int*)(img + 24) + ", bits " + *(int*)(img + 20));
        Module1.scImageHandler_SetQuality(90);
        string[] extensions = { "jpg", "png", "tif", "gif", "bmp" };
        for (int id = 0; id <= 4; id++) {
            IntPtr path = Marshal.StringToHGlobalAnsi(Path.Combine(args[1], "out." + extensions[id]));
            int result = Module1.scImageHandler_Save((sbyte*)path, (scMetaImg*)img, id);
            Marshal.FreeHGlobal(path);
            Console.WriteLine(extensions[id] + ": " + result + " " + LastError());
        }
        return 0;
    }
}
