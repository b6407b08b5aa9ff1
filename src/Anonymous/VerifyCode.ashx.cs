/*
 * Serves a CAPTCHA image over HTTP. ProcessRequest asks CreateValidateNumber for four characters,
 * which are drawn with a cryptographic generator through NextSecure. It stores their joined text
 * in session under "ValidateCode" and then writes the PNG that CreateCheckCodeImage renders. The
 * image uses System.Random only for colours, noise and placement. Two more builders are present:
 * CreateValidateString makes a five-character code and image and returns the text.
 * CreateValidateFunction draws an arithmetic question as a GIF and returns the numeric answer as a
 * string.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Security.Cryptography;

namespace TORNEBEX.Anonymous
{
    /// <summary>
    /// Session access is required because the expected code is kept in Session; IsReusable returns
    /// false, so ASP.NET does not share one instance between requests.
    /// </summary>
    public class VerifyCode : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// 验证码类型
        /// </summary>
        public enum ValidateType
        {
            str = 0,
            function = 1
        };

        /// <summary>
        /// Being static, one value is shared by every handler instance and every request in the
        /// application domain.
        /// </summary>
        public static string LocaleTag;

        public void ProcessRequest(HttpContext context)
        {
            string[] codes = CreateValidateNumber(4);
            StringBuilder sb = new StringBuilder(codes.Length);
            foreach (string strs in codes)
                sb.Append(strs);
            // The session value is the characters in drawn order with case preserved, e.g.
            // {"A","b","3","K"} becomes "Ab3K", and it is set before the image is rendered.
            context.Session["ValidateCode"] = sb.ToString();
            // The result is null only for a null or empty array, so with four codes an image is
            // always written.
            MemoryStream ms = CreateCheckCodeImage(codes);
            if (ms != null)
            {
                context.Response.ContentType = "image/png";
                // ToArray copies the whole buffer, so the stream position left at the end by Save
                // does not matter.
                context.Response.BinaryWrite(ms.ToArray());
            }
        }

        /// <summary>
        /// 验证码最大长度
        /// </summary>
        public int MaxLength
        {
            get { return 10; }
        }

        /// <summary>
        /// 验证码最小长度
        /// </summary>
        public int MinLength
        {
            get { return 1; }
        }

        #region 生成验证码方法
        /// <summary>
        /// 创建验证码的字符串
        /// </summary>
        /// <returns></returns>
        private string CreateValidateString()
        {
            // The image built here is discarded; only the five joined characters are returned.
            string[] codes = CreateValidateNumber(5);
            string validateString = string.Empty;
            for (int i = 0; i < codes.Length; i++)
            {
                validateString += codes[i];
            }
            CreateCheckCodeImage(codes);
            return validateString;
        }

        /// <summary>
        /// 生成验证码字符
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private string[] CreateValidateNumber(int length)
        {
            string Vchar = "2,3,4,5,6,7,8,9,A,B,C,D,E,F,G,H,J,K,L,M,N,P,Q,R,S,T,U,V,W,X,Y,Z";
            Vchar += ",2,3,4,5,6,7,8,9,a,b,c,d,e,f,g,h,i,j,k,m,n,p,q,r,s,t,u,v,w,x,y,z";
            Vchar += ",2,3,4,5,6,7,8,9";
            // Splitting gives 72 entries: 32 in the upper-case group, 32 in the lower-case group
            // and 8 trailing digits.
            string[] vcArray = Vchar.Split(new Char[] { ',' });
            int temp = -1;
            string[] VNum = new string[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    // With bounds 1 and 72 the index falls in 1..71, so entry 0 is never picked,
                    // though "2" still comes from entries 32 and 64.
                    int t = NextSecure(random, 1, vcArray.Length); //生成随机字符
                    // A repeat of the previous index is redrawn only once, so it can still repeat;
                    // different indices can also hold the same character.
                    if (t == temp) t = NextSecure(random, 1, vcArray.Length); //生成随机字符
                    // Starting temp at -1 means the first character is never redrawn.
                    temp = t;
                    VNum[i] = vcArray[t];
                }
            }
            return VNum;
        }

        /// <summary>
        /// 生成 [minValue, maxValue) 范围内的安全随机数
        /// </summary>
        private static int NextSecure(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            // Four random bytes become an unsigned value reduced modulo the span, e.g. bounds 1
            // and 72 give value % 71 + 1, in 1..71; maxValue must exceed minValue, since equal
            // bounds divide by zero.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// 创建验证码的图片
        /// </summary>
        /// <param name="checkCode">验证码</param>
        private System.IO.MemoryStream CreateCheckCodeImage(string[] checkCode)
        {
            if (checkCode == null || checkCode.Length == 0)
                return null;


            // Each character gets 32 pixels of width, so four codes give a 128 by 36 bitmap.
            Bitmap image = new Bitmap(checkCode.Length * 32, 36);
            Graphics g = Graphics.FromImage(image);

            // The finally block disposes the Graphics and the Bitmap even on return; the returned
            // MemoryStream already holds the encoded bytes.
            try
            {
                //生成随机生成器
                Random random = new Random();

                //清空图片背景色
                g.Clear(Color.White);

                Color[] color = { Color.Black, Color.Red, Color.DarkBlue, Color.Green, Color.Orange, Color.Brown, Color.DarkCyan, Color.Purple };
                string[] font = { "Arial", "Verdana", "Microsoft Sans Serif", "Comic Sans MS" };
                FontStyle[] fontStyle = { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic };
                // The loop runs once, drawing a single noise line.
                for (int i = 0; i < 1; i++)
                {
                    int cindex = random.Next(color.Length);
                    int x1 = random.Next(image.Width / 4);
                    // On a 128-pixel image x1 lies in 0..31 and x2 in 96..127, so the line spans
                    // most of the width; y values stay in 5..30.
                    int x2 = random.Next(image.Width * 3 / 4, image.Width);
                    int y1 = random.Next(5, image.Height - 5);
                    int y2 = random.Next(5, image.Height - 5);
                    //画噪音线
                    g.DrawLine(new Pen(color[cindex], 2), x1, y1, x2, y2);

                }
                for (int i = 0; i < checkCode.Length; i++)
                {
                    int cindex = random.Next(color.Length);
                    int findex = random.Next(font.Length);
                    int futindex = random.Next(fontStyle.Length);
                    Font f = new Font(font[findex], 20, fontStyle[futindex]);
                    // This replaces the randomly chosen font, so every character is drawn in the
                    // first font at 20 points with the regular style.
                    f = new Font(font[0], 20, fontStyle[0]);
                    Brush b = new SolidBrush(color[cindex]);
                    float x = 5;
                    float y = 0;
                    float w = 42;
                    float h = 30;
                    int t = random.Next(10);
                    int s = random.Next(image.Height - (int)h);
                    // Resetting t and s to zero leaves no random offset, though both draws still
                    // advance the generator.
                    t = 0;
                    s = 0;
                    // Boxes start at 5 + 25·i and are 42 wide, e.g. i = 3 spans 80..122, which
                    // fits the 128-pixel width; centred text places characters 25 pixels apart.
                    RectangleF r = new RectangleF(x + t + (float)i * 25, y + s, w, h);
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    g.DrawString(checkCode[i], f, b, r, sf);
                }

                //画图片的前景噪音点
                for (int i = 0; i < 200; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);

                    // random.Next() is non-negative, so the top (alpha) byte of each noise pixel
                    // ranges over 0..127.
                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }

                //保存图片数据
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream;
            }
            finally
            {
                g.Dispose();
                image.Dispose();
            }
        }

        #endregion

        #region 生成验证字符生成验证码

        //第二种验证码
        private string CreateValidateFunction()
        {
            //准备一些基本变量            
            Random ran = new Random();
            int iX, iY;

            //生成验证码的变量
            string strTmp;
            string strResult;

            // Next(5) yields 0..4: 1 gives subtraction, 2 gives multiplication, and 0, 3 and 4
            // give addition.
            switch (ran.Next(5))
            {
                case 1:
                    iX = ran.Next(4, 10);
                    // iY is below iX, so the difference is 1..8, e.g. 7 and 3 give "7 - 3 =  "
                    // with answer "4".
                    iY = ran.Next(1, iX);
                    strResult = (iX - iY).ToString();
                    strTmp = string.Format("{0} - {1} =  ", iX.ToString(), iY.ToString());
                    break;
                case 2:
                    // Both operands lie in 1..8, so the product is at most 64.
                    iX = ran.Next(1, 9);
                    iY = ran.Next(1, 9);
                    strResult = (iX * iY).ToString();
                    strTmp = string.Format("{0} × {1} =  ", iX.ToString(), iY.ToString());
                    break;
                default:
                    // Both operands lie in 1..8, so the sum ranges over 2..16.
                    iX = ran.Next(1, 9);
                    iY = ran.Next(1, 9);
                    strResult = (iX + iY).ToString();
                    strTmp = string.Format("{0} + {1} =  ", iX.ToString(), iY.ToString());
                    break;
            }

            //制作验证码
            Bitmap bmp = new Bitmap(105, 24);    //生成图片
            Graphics g = Graphics.FromImage(bmp);
            g.Clear(Color.White);

            //画点
            Color[] color = { Color.Black, Color.Red, Color.DarkBlue, Color.Green, Color.Brown, Color.DarkCyan, Color.Purple };
            for (int i = 0; i < 100; i++)
            {
                int x = ran.Next(bmp.Width);
                int y = ran.Next(bmp.Height);
                bmp.SetPixel(x, y, Color.FromArgb(ran.Next()));
            }
            //画圈 
            for (int i = 0; i < 30; i++)
            {
                int x = ran.Next(bmp.Width);
                int y = ran.Next(bmp.Height);
                int w = ran.Next(1, 5);
                // Next(Length - 1) gives 0..5, so the last colour, Purple, is never chosen here or
                // in the later draws.
                Pen pen = new Pen(color[ran.Next(color.Length - 1)], 2);
                g.DrawEllipse(pen, x, y, 1, 1);
            }
            PointF[] point = new PointF[4];
            for (int j = 0; j < 1; j++)
            {
                for (int i = 0; i < point.Length; i++)
                {
                    int section = i % point.Length;
                    // Each control point stays in its own quarter of the 105-pixel width: 0..25,
                    // 26..51, 52..77 and 78..104, so the curve runs left to right.
                    int randx = ran.Next(bmp.Width * section / point.Length, bmp.Width * (section + 1) / point.Length);
                    int randy = ran.Next(bmp.Height);
                    point[i] = new PointF(randx, randy);
                }
                Pen pen = new Pen(color[ran.Next(color.Length - 1)], 2);
                g.DrawBezier(pen, point[0], point[1], point[2], point[3]);

            }

            // 画验证码字符串 
            g.DrawString
            (
                strTmp,
                new Font("", 18, FontStyle.Regular),
                new SolidBrush(color[ran.Next(color.Length - 1)]),
                new Point(50, 13),
                new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                }
            );
            // The width and height are reduced by one so the one-pixel border stays inside the
            // bitmap.
            g.DrawRectangle(new Pen(Color.DarkGray), 0, 0, bmp.Width - 1, bmp.Height - 1);

            //生成图片流
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
            // Only the answer text is returned; the GIF bytes stay in the local stream.
            return strResult;
        }
        #endregion


        #region IHttpHandler 成员

        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler for each request.
            get { return false; }
        }
        #endregion
    }
}
