/*
 * Makes fixed-height thumbnails with System.Drawing and gathers basic facts about image files.
 * ResizeImage loads the source, turns it upright from its Exif orientation, works out the width
 * from the upright aspect ratio, draws it onto a new bitmap over black and saves it, creating the
 * target folder first. GetProperties fills an ImageEditorProperties object and leaves defaults for
 * whatever it cannot read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace WebCmsCreator
{
    public class ImageEditorProperties
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string ImageName { get; set; }
        public string ImageType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// For example: "cat (.jpg) 4000 x 3000 1,234,567 bytes". The size uses "N0" grouping from
        /// the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}) {2} x {3} {4} bytes", ImageName, ImageType, this.Width, this.Height, this.FileSize.ToString("N0"));
        }
    }

    public static class ImageEditor
    {
        const int exifOrientationID = 0x0112; //274

        /// <summary>
        /// Resizes an image from source to dest with the given height. The width is calculated from the existing aspect ratio of the source image.
        /// </summary>
        public static void ResizeImage(string source, string dest, int height, int width = 0)
        {
            System.Drawing.SolidBrush fillBrush = null;
            Bitmap imageThumb = null;
            Bitmap srcImage = null;
            Graphics graphic = null;

            try
            {
                string destDir = Path.GetDirectoryName(dest);
                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                fillBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

                srcImage = new Bitmap(source);

                // We need to see if the image is part of a camera image set and determine the orientation of the image to render correctly to the thumbnail image
                // This orientation data is defined by the Exif Orientation ID

                if (srcImage.PropertyIdList.Contains(exifOrientationID))
                {
                    System.Drawing.Imaging.PropertyItem pi = srcImage.GetPropertyItem(exifOrientationID);
                    int orientation = BitConverter.ToUInt16(pi.Value, 0);                 
                    RotateFlipType rotateFlip = RotateFlipType.RotateNoneFlipNone;

                    // Orientations 3 and 4 need a half turn, 5 and 6 a quarter turn, and 7 and 8
                    // three quarters; other values start with no rotation.
                    if (orientation == 3 || orientation == 4)
                    {
                        rotateFlip = RotateFlipType.Rotate180FlipNone;                      
                    }
                    else if (orientation == 5 || orientation == 6)
                    {
                        rotateFlip = RotateFlipType.Rotate90FlipNone;
                    }
                    else if (orientation == 7 || orientation == 8)
                    {
                        rotateFlip = RotateFlipType.Rotate270FlipNone;                      
                    }

                    // The mirrored orientations add a horizontal flip to the rotation chosen
                    // above. For example, 5 combines Rotate90FlipNone with RotateNoneFlipX, which
                    // is Rotate90FlipX.
                    if (orientation == 2 || orientation == 4 || orientation == 5 || orientation == 7)
                    {
                        rotateFlip = rotateFlip | RotateFlipType.RotateNoneFlipX;
                    }

                    if (rotateFlip != RotateFlipType.RotateNoneFlipNone)
                    {
                        srcImage.RotateFlip(rotateFlip);
                    }
                }

                // Computed after the rotation, so a turned portrait photo uses its upright shape.
                // For example, a 4000 x 3000 source at height 300 gives a ratio of 1.333 and a
                // width of 400. Any width that was passed in is replaced here.
                var aspectRatio = (double)srcImage.Width / srcImage.Height;
                width = (int)(height * aspectRatio);

                imageThumb = new Bitmap(width, height);
                graphic = Graphics.FromImage(imageThumb);
                graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                graphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Black is painted first, so transparent parts of the source show as black in the
                // thumbnail.
                graphic.FillRectangle(fillBrush, new RectangleF(0, 0, width, height));
                graphic.DrawImage(srcImage, 0, 0, width, height);

                imageThumb.Save(dest);

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on both success and failure. The Graphics object is released before the
                // bitmap it draws on.
                graphic?.Dispose();
                imageThumb?.Dispose();
                srcImage?.Dispose();
                fillBrush?.Dispose();
            }
        }

        /// <summary>
        /// Gets information about an image source
        /// </summary>
        public static ImageEditorProperties GetProperties(string source)
        {
            // The two reads are in separate try blocks, so a failure in one keeps the results of
            // the other; an unreadable image leaves Width and Height at 0.
            ImageEditorProperties properties = new ImageEditorProperties();

            properties.FilePath = source;

            try
            {
                properties.FileName = System.IO.Path.GetFileNameWithoutExtension(source);
                properties.ImageType = System.IO.Path.GetExtension(source);

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(source);
                properties.FileSize = fileInfo.Length;

                properties.ImageName = properties.FileName;
            }
            catch (Exception)
            {
            }

            try
            {
                using (Bitmap bmp = new Bitmap(source))
                {
                    properties.Width = bmp.Width;
                    properties.Height = bmp.Height;
                }
            }
            catch (Exception)
            {
            }

            return properties;
        }
    }
}
