namespace Valdanix.DrareVan.Style
{
    using System.Drawing;

    /// <summary>
    /// Bitmaps of the Dock (blank placeholder images embedded from Resources/*.png).
    /// </summary>
    public static class ImageResources
    {
        #region Bitmaps

        public static Bitmap tool => GetBitmap(nameof(tool));

        public static Bitmap updateRedWithoutBackground => GetBitmap(nameof(updateRedWithoutBackground));

        public static Bitmap lockWithoutBackground => GetBitmap(nameof(lockWithoutBackground));

        public static Bitmap recentlyInstalledGreenDot => GetBitmap(nameof(recentlyInstalledGreenDot));

        public static Bitmap not_show__16x16_ => GetBitmap(nameof(not_show__16x16_));

        public static Bitmap not_show__32x32_ => GetBitmap(nameof(not_show__32x32_));

        public static Bitmap show__32x32_ => GetBitmap(nameof(show__32x32_));

        public static Bitmap About_32x32_ => GetBitmap(nameof(About_32x32_));

        #endregion

        private static Bitmap GetBitmap(string name)
        {
            using var stream = typeof(ImageResources).Assembly.GetManifestResourceStream("Valdanix.DrareVan.Style.Resources." + name + ".png");
            using var image = new Bitmap(stream);
            return new Bitmap(image); // a copy: a bitmap read from a stream needs the stream as long as it lives
        }
    }
}
