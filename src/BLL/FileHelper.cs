/*
 * Reads file extensions and recompresses uploaded images into a stream. CompressImage caps the
 * longer side at 2000 pixels and draws the scaled picture centred on a light background. It then
 * saves the result as JPEG at the given quality. While the output exceeds size kilobytes, it calls
 * itself with the quality lowered by 10, and it gives up once the quality falls below zero.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TORNEBEX.BLL
{
    public static class FileHelper
    {
        /// <summary>
        /// 获前端传来的文件后缀名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileExtension(string fileName)
        {
            // Returns the text after the last dot, without the dot: "a.b.jpg" gives "jpg", and a
            // name with no dot gives "".
            string[] temp = fileName.Split('.');
            if (temp.Length < 2) return "";
            return temp[temp.Length-1];
        }


        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="quality">压缩质量</param>
        /// <param name="size">最大大小(K)</param>
        /// <returns></returns>

        public static bool CompressImage(System.IO.Stream source, out System.IO.Stream destination, int quality = 90, int size = 300)
        {

            // Every call, recursive ones included, starts a fresh MemoryStream, so the caller
            // receives the stream of the last attempt.
            destination = new MemoryStream(); //初始化输出流

            // Loading happens before the try, so an unreadable source throws instead of returning
            // false.
            System.Drawing.Image img = System.Drawing.Image.FromStream(source);//初始化图片

            System.Drawing.Imaging.ImageFormat fmt = img.RawFormat;

            var targetHeight = img.Height;

            var targetWidth = img.Width;

            #region 原尺寸比较

            // The longer side is capped at 2000 and the other side is scaled in proportion with
            // integer division. A 3000x4000 picture gets a 1500x2000 target, and one under 2000 on
            // both sides keeps its size.
            if (img.Width < img.Height)
            {
                targetHeight = img.Height > 2000 ? 2000 : img.Height;
                targetWidth = img.Height > 2000 ? img.Width * 2000 / img.Height : img.Width;
            }
            else
            {
                targetWidth = img.Width > 2000 ? 2000 : img.Width;
                targetHeight = img.Width > 2000 ? img.Height * 2000 / img.Width : img.Height;
            }
            #endregion


            var resizeWidth = 0;
            var resizeHeight = 0;
            System.Drawing.Size sourceSize = new System.Drawing.Size(img.Width, img.Height);
            if (sourceSize.Width > targetHeight || sourceSize.Width > targetWidth)
            {
                if (sourceSize.Width * targetHeight > sourceSize.Width * targetWidth)
                {
                    resizeWidth = targetWidth;
                    resizeHeight = (targetWidth * sourceSize.Height) / sourceSize.Width;
                }
                else
                {
                    resizeHeight = targetHeight;
                    resizeWidth = (sourceSize.Width * targetHeight) / sourceSize.Height;
                }
            }
            else
            {
                resizeWidth = sourceSize.Width;
                resizeHeight = sourceSize.Height;
            }

            Bitmap outBitmap = new Bitmap(targetWidth, targetHeight);

            Graphics graphics = Graphics.FromImage(outBitmap);
            graphics.Clear(System.Drawing.Color.WhiteSmoke);

            graphics.CompositingQuality = CompositingQuality.HighQuality;//高质量
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;//高精度
            // Draws the whole source into a resizeWidth by resizeHeight rectangle centred on the
            // target canvas. In the 3000x4000 case the resize is 1500x2000 and fills the canvas;
            // any margin left keeps the WhiteSmoke fill.
            graphics.DrawImage(img, new Rectangle((targetWidth - resizeWidth) / 2, (targetHeight - resizeHeight) / 2, resizeWidth, resizeHeight), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            graphics.Dispose();

            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = quality;//设置压缩的比例
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int i = 0; i < arrayICI.Length; i++)
                {

                    // The first encoder described as JPEG is used, so the output is JPEG whatever
                    // the input format. Only when no JPEG encoder exists is the original format
                    // kept and the size limit skipped.
                    if (arrayICI[i].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[i];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    outBitmap.Save(destination, jpegICIinfo, ep);
                    // Above size kilobytes, the whole process restarts from source at 10 lower
                    // quality. With the defaults, the attempts run 90, 80 and so on down to 0, and
                    // a drop to -10 returns false.
                    if (destination.Length > 1024 * size) //大于size K
                    {
                        quality -= 10;
                        return quality >= 0 && CompressImage(source, out destination, quality, size);
                    }
                    // Rewinds so the caller reads the image from its start.
                    destination.Position = 0;
                }
                else
                {
                    outBitmap.Save(destination, fmt);
                    destination.Position = 0;
                }
                return true;
            }
            catch
            {
                // A failure while encoding returns false instead of throwing, and the finally
                // block still disposes both images.
                return false;
            }
            finally
            {
                img.Dispose();
                outBitmap.Dispose();
            }

        }

 
    }
}
