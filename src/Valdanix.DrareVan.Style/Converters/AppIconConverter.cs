/*
 * Builds a WPF ImageSource icon for a ProductModel. It loads the image from the local IconLocation
 * when one is set, otherwise downloads IconUrl, and uses the bundled tool image if neither
 * produces one. Three flags pick a fixed square size of 60, 24 or 40 pixels. With no flag set, the
 * product's state chooses an overlay: an update badge, a lock, or a recently-installed dot.
 * Results go into a static cache keyed by product name and icon type and shared by every instance,
 * so later conversions return the image first built for that key even after the product's state
 * changes. ConvertBlackAndWhite is a separate static bitmap helper.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;

    using Valdanix.DrareVan.Models;

    public class AppIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Keys are (product name, icon type) pairs. No entry is removed anywhere in this class, so
        /// cached images live as long as the type.
        /// </summary>
        private static Dictionary<Tuple<string, ProductModel.IconType>, ImageSource> _iconCache = new Dictionary<Tuple<string, ProductModel.IconType>, ImageSource>();

        public bool IsLargeAppIcon { get; set; }

        public bool IsSmallAppIcon { get; set; }

        public bool IsRegularIcon { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The value must be a ProductModel, because any other non-null type leaves
            // currentProduct null and the cache lookup below then throws NullReferenceException.
            ProductModel currentProduct = value as ProductModel;

            ImageSource cachedIcon = null;

            if (IsLargeAppIcon)
            {
                // This is a linear scan over the cache. On a miss, FirstOrDefault returns a
                // default KeyValuePair whose Value is null, which the check below treats as not
                // cached.
                cachedIcon = _iconCache.Where(k => k.Key.Item1 == currentProduct.Name && k.Key.Item2 == ProductModel.IconType.BigAppIcon).FirstOrDefault().Value;
            }
            else if (IsSmallAppIcon)
            {
                cachedIcon = _iconCache.Where(k => k.Key.Item1 == currentProduct.Name && k.Key.Item2 == ProductModel.IconType.SmallAppIcon).FirstOrDefault().Value;
            }
            else if (IsRegularIcon)
            {
                cachedIcon = _iconCache.Where(k => k.Key.Item1 == currentProduct.Name && k.Key.Item2 == ProductModel.IconType.RegularIcon).FirstOrDefault().Value;
            }
            else
            {
                // Without a size flag the key uses the product's own Icon value, which is the key
                // the overlay branches store under at the end of the try block.
                cachedIcon = _iconCache.Where(k => k.Key.Item1 == currentProduct.Name && k.Key.Item2 == currentProduct.Icon).FirstOrDefault().Value;
            }

            if (cachedIcon != null)
            {
                return cachedIcon;
            }


            Image img = null;

            if (currentProduct.IconLocation != null)
            {
                img = ImageUtils.GetImage(currentProduct.IconLocation);
            }
            else
            {
                // The download runs on a pool thread and .Result blocks the caller until it
                // completes. Any exception from it arrives wrapped in AggregateException here,
                // before the try block below.
                img = Task.Run(async () => await ImageUtils.GetImageFromUrlAsync(currentProduct.IconUrl)).Result;
            }

            if (img == null)
            {
                img = ImageResources.tool;
            }

            ImageSource imageSource = null;
            // Every path inside this try returns. Any exception raised here, including a
            // duplicate-key ArgumentException from Dictionary.Add, falls to the empty catch and
            // the method returns null.
            try
            {
                if (IsLargeAppIcon)
                {
                    // The Bitmap constructor scales the image to 60x60 pixels. Setting 96 dpi
                    // makes WPF treat those pixels as 60 device-independent units.
                    Bitmap resizedBitmap = new Bitmap(img, 60, 60);
                    resizedBitmap.SetResolution(96f, 96f);

                    imageSource = ImageUtils.BitmapToImageSource(resizedBitmap);
                    _iconCache.Add(new Tuple<string, ProductModel.IconType>(currentProduct.Name, ProductModel.IconType.BigAppIcon), imageSource);
                    return imageSource;
                }
                else if (IsSmallAppIcon)
                {
                    Bitmap resizedBitmap = new Bitmap(img, 24, 24);
                    resizedBitmap.SetResolution(96f, 96f);

                    imageSource = ImageUtils.BitmapToImageSource(resizedBitmap);
                    _iconCache.Add(new Tuple<string, ProductModel.IconType>(currentProduct.Name, ProductModel.IconType.SmallAppIcon), imageSource);
                    return imageSource;
                }

                else if (IsRegularIcon)
                {
                    Bitmap resizedBitmap = new Bitmap(img, 40, 40);
                    resizedBitmap.SetResolution(96f, 96f);

                    imageSource = ImageUtils.BitmapToImageSource(resizedBitmap);
                    _iconCache.Add(new Tuple<string, ProductModel.IconType>(currentProduct.Name, ProductModel.IconType.RegularIcon), imageSource);
                    return imageSource;
                }

                // Update badge: the product is activated, or is free and installed, and it needs
                // an update. This test comes first, so an activated product needing an update
                // never gets the recently-installed dot.
                if ((currentProduct.IsAnyActivated() || (currentProduct.IsFree() && currentProduct.IsInstalled())) && currentProduct.NeedsUpdate())
                {
                    Bitmap update = ImageResources.updateRedWithoutBackground;                        

                    img = ImageUtils.AddInfoImage(
                        img,
                        update,
                        false
                    );

                    // The composed image is copied into a new Bitmap before conversion. Overlay
                    // results are not resized to 40x40 the way the plain branch is.
                    imageSource = ImageUtils.BitmapToImageSource(new Bitmap(img));
                }
                else if (!currentProduct.IsAnyActivated() && !currentProduct.IsFree() && (currentProduct.ProductCommerceType != AppCommercialType.maintenance))
                {
                    Bitmap locked = ImageResources.lockWithoutBackground;

                    img = ImageUtils.AddInfoImage(
                        img,
                        locked,
                        true
                    );

                    imageSource = ImageUtils.BitmapToImageSource(new Bitmap(img)); 
                }
                else if (currentProduct.IsRecentlyInstalled())
                {
                    Bitmap recentlyInstalled = ImageResources.recentlyInstalledGreenDot;
                       
                    img = ImageUtils.AddInfoImage(
                        img, 
                        recentlyInstalled,
                        true
                    );

                    imageSource = ImageUtils.BitmapToImageSource(new Bitmap(img));
                }
                else
                {
                    // A plain product with no badge is sized 40x40 like IsRegularIcon, but it is
                    // cached under the product's own Icon type.
                    Bitmap resizedBitmap = new Bitmap(img, 40, 40);
                    resizedBitmap.SetResolution(96f, 96f);

                    imageSource = ImageUtils.BitmapToImageSource(resizedBitmap);
                }

                // Stored under currentProduct.Icon, the same key the no-flag lookup at the top of
                // the method reads.
                _iconCache.Add(new Tuple<string, ProductModel.IconType>(currentProduct.Name, currentProduct.Icon), imageSource);

                return imageSource;
            }
            catch
            {

            }


            return null;
            
        }
        /// <summary>
        /// Returns a new bitmap the same size as the original. The ColorMatrix zeroes every colour
        /// row and scales alpha by 0.65, so each pixel becomes black at 65% of its original alpha,
        /// giving a faded silhouette.
        /// </summary>
        public static Bitmap ConvertBlackAndWhite(Bitmap original)
        {
            try
            {

                //create a blank bitmap the same size as original
                Bitmap newBitmap = new Bitmap(original.Width, original.Height);

                //get a graphics object from the new image
                Graphics g = Graphics.FromImage(newBitmap);

                // create the ColorMatrix
                ColorMatrix colorMatrix = new ColorMatrix(
                   new float[][]
                   {
                        new float[] {0, 0, 0, 0, 0},
                        new float[] {0, 0, 0, 0, 0},
                        new float[] {0, 0, 0, 0, 0},
                        new float[] {0, 0, 0, 0.65f, 0},
                        new float[] {0, 0, 0, 0, 1}
                   });

                //create some image attributes
                ImageAttributes attributes = new ImageAttributes();

                //set the color matrix attribute
                attributes.SetColorMatrix(colorMatrix);
                
                //draw the original image on the new image
                //using the color matrix
                g.DrawImage(
                            original,
                            new Rectangle(0, 0, original.Width, original.Height),
                            0,
                            0,
                            original.Width,
                            original.Height,
                            GraphicsUnit.Pixel,
                            attributes
                        );

                //dispose the Graphics object
                g.Dispose();
                attributes.Dispose();

                return newBitmap;
            }
            catch
            {
            }

            // On any exception the caller gets its own input back, so it cannot assume a distinct
            // bitmap was returned.
            return original;
          
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
