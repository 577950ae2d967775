// The icon art is missing: every icon here is a blank (transparent) placeholder bitmap of the right size.
using System.Drawing;
using System.Drawing.Imaging;

namespace UIThemes
{
    /// <summary>
    /// Each property calls Blank on every read, so two reads give two distinct 16 by 16 Bitmap
    /// objects rather than one shared instance; a caller that compares icons by reference or wants
    /// one object must keep the first it gets, and each Bitmap holds a GDI+ resource until it is
    /// disposed.
    /// </summary>
    public static class Icons16Pixel
    {
        private static Bitmap Blank() => new Bitmap(16, 16, PixelFormat.Format32bppArgb);

        public static Bitmap Export => Blank();
        public static Bitmap Help => Blank();
        public static Bitmap Home => Blank();
        public static Bitmap Import => Blank();
        public static Bitmap Log => Blank();
        public static Bitmap Renew => Blank();
        public static Bitmap Script => Blank();
        public static Bitmap ScriptAdd => Blank();
        public static Bitmap ScriptAddAs => Blank();
        public static Bitmap ScriptDel => Blank();
        public static Bitmap ScriptEdit => Blank();
        public static Bitmap Start => Blank();
        public static Bitmap Stop => Blank();
        public static Bitmap Undo => Blank();
    }

    /// <summary>
    /// The same holds at 32 by 32: every read of a property here builds a new Bitmap, so two reads
    /// of the same icon never give the same object.
    /// </summary>
    public static class Icons32Pixel
    {
        private static Bitmap Blank() => new Bitmap(32, 32, PixelFormat.Format32bppArgb);

        public static Bitmap Help => Blank();
        public static Bitmap Home => Blank();
        public static Bitmap Log => Blank();
        public static Bitmap Play => Blank();
        public static Bitmap Renew => Blank();
        public static Bitmap Script => Blank();
        public static Bitmap Stop => Blank();
        public static Bitmap Undo => Blank();
    }
}
