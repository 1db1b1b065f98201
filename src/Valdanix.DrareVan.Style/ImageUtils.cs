namespace Valdanix.DrareVan.Style
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Valdanix.DrareVan.Services.Logger;

    public static class ImageUtils
    {
        #region Load

        /// <summary>
        /// Loads an image from a local file, null when it cannot be read
        /// </summary>
        public static Image GetImage(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:3f0c2a9e5b7d4c1a8e6f9d2b4a7c1e05" + "\nUnexpected error occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Downloads an image (e.g. a product icon), null when it cannot be had
        /// </summary>
        public static async Task<Image> GetImageFromUrlAsync(string url)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(url))
                {
                    using var http = new HttpClient();
                    var bytes = await http.GetByteArrayAsync(url);
                    return new Bitmap(new MemoryStream(bytes));
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:9a41d7e2c6b84f0d93e5a1c8b2f6d470" + "\nUnexpected error occurred", ex);
            }

            return null;
        }

        #endregion

        #region Convert

        public static ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            using var memory = new MemoryStream();
            bitmap.Save(memory, ImageFormat.Png);
            memory.Position = 0;

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            return bitmapImage;
        }

        public static ImageSource ConvertImageSource(this Bitmap bitmap)
        {
            return BitmapToImageSource(bitmap);
        }

        /// <summary>
        /// Draws the icon at 40x40 with a badge (update, lock, recently installed) in its top right corner, or bottom right corner
        /// </summary>
        public static Image AddInfoImage(Image image, Bitmap infoImage, bool bottomCorner)
        {
            const int size = 40;
            const int infoSize = 16;

            var result = new Bitmap(size, size);
            result.SetResolution(96f, 96f);

            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, 0, 0, size, size);
                graphics.DrawImage(infoImage, size - infoSize, bottomCorner ? size - infoSize : 0, infoSize, infoSize);
            }

            return result;
        }

        #endregion
    }
}
