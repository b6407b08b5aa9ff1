/*
 * Saves uploaded images to a mapped server folder and deletes files by virtual path. The main
 * saveImage overload checks size and presence, then asks FileExtension for the type found in the
 * upload's first two bytes. Only then does it write the file under a GUID name, taking the
 * extension from that type and not from the uploaded name. FileExtension first writes the upload
 * to a temporary file under /Upload to read those bytes, so each accepted image is written twice.
 * Every path goes through HttpContext.Current, so these methods need a live request.
 */
using System;
using System.Web;
using System.IO;

namespace TORNEBEX.Common
{
    //文件操作类
    public class FileIO
    {

        /// <summary>
        /// Each member's value is the number FileExtension builds from a file's first two bytes;
        /// none marks anything unmatched.
        /// </summary>
        public enum FileType
        {
           none=0, 
           gif=7173,
           jpg =255216,
           png =13780,
           bmp =6677
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public bool saveImage(HttpPostedFile file, string savePath, out string FileNameFull, out string err)
        {
            // Passes 102400, which the main overload reads as kilobytes, giving a 100 MB limit.
            return saveImage(file, savePath, "", 1024 * 100, out FileNameFull, out err);
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public bool saveImage(HttpPostedFile file, string savePath, int maxSize, out string FileNameFull, out string err)
        {
            return saveImage(file, savePath, "", maxSize, out FileNameFull, out err);
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public bool saveImage(HttpPostedFile file, string savePath, string prefix, int maxSize, out string FileNameFull, out string err)
        {
            FileNameFull = "";
            err = "";
            try
            {
                // maxSize is in kilobytes and the test uses >=, so a file of exactly maxSize *
                // 1024 bytes is refused.
                if (file.ContentLength >= maxSize * 1024)
                {

                    // Limits under 1024 KB are reported in KB, larger ones in whole MB by integer
                    // division, so 1536 is reported as 1MB.
                    if(maxSize<1024)
                    {
                        err =  string.Format("文件大小不能超过{0}KB", maxSize);
                    }
                    else
                        err =  string.Format("文件大小不能超过{0}MB", maxSize/1024);

                    return false;

                } 


                if(string.IsNullOrEmpty(file.FileName) )  
                {
                    err = "无文件";
                    return false;
                }

                Guid newGuid = Guid.NewGuid();
                FileType t = FileExtension(file);
                var fileExt =  t.ToString().ToLower();
               

                // Gives prefix_ followed by 32 hex digits and the detected type, or no prefix part
                // when prefix is empty.
                string fileName = string.Format("{0}{1}.{2}",prefix==""?"":prefix+"_",newGuid.ToString("N"), fileExt);


                // This is the virtual path handed back; it is switched to forward slashes only on
                // success.
                FileNameFull = string.Format("{0}\\{1}", savePath, fileName);



                string webPath;
                switch (t)
                {
                    case FileType.bmp:
                    case FileType.gif:
                    case FileType.png:
                    case FileType.jpg:
                          // savePath is a virtual path mapped to disk here, and the folder is
                          // created if missing.
                          webPath = HttpContext.Current.Server.MapPath(savePath);

                         string filePath = string.Format("{0}\\{1}", webPath, fileName);

                         if (!Directory.Exists(webPath))
                             Directory.CreateDirectory(webPath);
                         file.SaveAs(filePath);
                         FileNameFull = FileNameFull.Replace("\\", "/");
                         return true;
                    // FileType.none lands here, including every failure inside FileExtension.
                    default:
                        err = "支持格式：|jpg|gif|bmp|png";
                        return false;
                }


            }
            catch (Exception ex)
            { err = ex.Message; return false; }

        }



        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool removeFile(string filePath)
        {
            // Returns true whether or not a file existed at the mapped path.
            string webPath = HttpContext.Current.Server.MapPath(filePath);

            if (File.Exists(webPath))
                File.Delete(webPath);


            return true;
        }

       

        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public FileType FileExtension(HttpPostedFile f)
        {
            try
            {
                // The upload is copied to a uniquely named temporary file so that its leading
                // bytes can be read from disk.
                string tmp =HttpContext.Current.Server.MapPath("\\Upload\\~" + Guid.NewGuid().ToString("N") + ".tmp");
                f.SaveAs(tmp);


                FileStream myFile = new FileStream(tmp, FileMode.Open, FileAccess.Read);
              
                using (BinaryReader r = new BinaryReader(myFile))
                {


                    string fileclass = "";
                    byte buffer;
                    // A file shorter than two bytes makes ReadByte throw, and the catch turns that
                    // into none.
                    buffer = r.ReadByte();
                    // The two bytes' decimal forms are joined as text and parsed, so bytes 10 and
                    // 20 give "1020", which matches no member and yields none.
                    fileclass = buffer.ToString();
                    buffer = r.ReadByte();
                    fileclass += buffer.ToString();


                    // The stream is closed before the delete because its open handle would block
                    // File.Delete.
                    myFile.Close();

                    File.Delete(tmp);


                    switch (int.Parse(fileclass))
	                {
                        case (int)FileType.bmp:
                        case (int)FileType.gif :
                        case (int)FileType.jpg :
                        case (int)FileType.png:
		                return (FileType)(int.Parse(fileclass)); 

                        default:
                            return FileType.none;
	                }


                }


            }
            catch
            { return FileType.none; }
        }
    }
}
