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
            string[] temp = fileName.Split('.');
            if (temp.Length < 2) return "";
            return temp[temp.Length-1];
        }


        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="flag">压缩质量</param>
        /// <param name="size">最大大小(K)</param>
        /// <returns></returns>

        public static bool CompressImage(System.IO.Stream source, out System.IO.Stream destination, int flag = 90, int size = 300)
        {

            destination = new MemoryStream(); //初始化输出流

            System.Drawing.Image img = System.Drawing.Image.FromStream(source);//初始化图片

            System.Drawing.Imaging.ImageFormat fmt = img.RawFormat;

            var tagetHeight = img.Height;

            var tagetWidth = img.Width;

            #region 原尺寸比较

            if (img.Width < img.Height)
            {
                tagetHeight = img.Height > 2000 ? 2000 : img.Height;
                tagetWidth = img.Height > 2000 ? img.Width * 2000 / img.Height : img.Width;
            }
            else
            {
                tagetWidth = img.Width > 2000 ? 2000 : img.Width;
                tagetHeight = img.Width > 2000 ? img.Height * 2000 / img.Width : img.Height;
            }
            #endregion


            var resizeWidth = 0;
            var resizeHeight = 0;
            System.Drawing.Size size1 = new System.Drawing.Size(img.Width, img.Height);
            if (size1.Width > tagetHeight || size1.Width > tagetWidth)
            {
                if (size1.Width * tagetHeight > size1.Width * tagetWidth)
                {
                    resizeWidth = tagetWidth;
                    resizeHeight = (tagetWidth * size1.Height) / size1.Width;
                }
                else
                {
                    resizeHeight = tagetHeight;
                    resizeWidth = (size1.Width * tagetHeight) / size1.Height;
                }
            }
            else
            {
                resizeWidth = size1.Width;
                resizeHeight = size1.Height;
            }

            Bitmap outBitmap = new Bitmap(tagetWidth, tagetHeight);

            Graphics graphics = Graphics.FromImage(outBitmap);
            graphics.Clear(System.Drawing.Color.WhiteSmoke);

            graphics.CompositingQuality = CompositingQuality.HighQuality;//高质量
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;//高精度
            graphics.DrawImage(img, new Rectangle((tagetWidth - resizeWidth) / 2, (tagetHeight - resizeHeight) / 2, resizeWidth, resizeHeight), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            graphics.Dispose();

            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = flag;//设置压缩的比例
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int i = 0; i < arrayICI.Length; i++)
                {

                    if (arrayICI[i].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[i];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    outBitmap.Save(destination, jpegICIinfo, ep);
                    if (destination.Length > 1024 * size) //大于size K
                    {
                        flag -= 10;
                        return flag >= 0 && CompressImage(source, out destination, flag, size);
                    }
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
