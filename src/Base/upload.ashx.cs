/*
 * Accepts a photo upload for the record whose id comes from the query string. saveImage validates
 * the first posted file and saves it under /UploadFiles with a name built from that id and the
 * time. On success, the relative path is written to F_PhotoFile of T_Expert_Main. The response is
 * a small object literal reporting success with the file path, or the validation error.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using DBHelper;

namespace TORNEBEX.Base
{
    public class upload : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set from the authenticated user name on each request.
        /// </summary>
        private int uid { set; get; }

        public void ProcessRequest(HttpContext context)
        {
            sqlHelper h = new sqlHelper(Glo.dbo_ConnectionString);

            context.Response.ContentType = "application/Json";
            // int.Parse throws FormatException unless the user name is numeric.
            uid = int.Parse(context.User.Identity.Name);

            HttpPostedFile _upfile;
            string rStr;
            string filefullname, err;
            string fid = context.Request.QueryString["id"]; //商品编号
            // The same id is both the row key for the update and the prefix of the saved file
            // name.
            int id = int.Parse(fid);

            // Only the first posted file is handled; a request with no files throws here.
            _upfile = context.Request.Files[0];
            if (saveImage(fid, _upfile, out filefullname, out err))
            {
                string sql = @"Update T_Expert_Main Set F_PhotoFile = @file Where Id=@id";
                SqlParameter[] p1 = { new SqlParameter("id", id), new SqlParameter("file", filefullname) };
                h.execNonQuery(sql, p1);
            }
            else
            {
                rStr = "{success:false,err:\"照片，" + err + "\"}";
                context.Response.Write(rStr);
                return;
            }
            rStr = "{success:true,file:\"" + HttpUtility.JavaScriptStringEncode(filefullname) + "\"}";
            context.Response.Write(rStr);
        }

        /// <summary>
        /// 保存上传的图片（不超过100K，支持jpg、gif、bmp、png）
        /// </summary>
        private bool saveImage(string title, HttpPostedFile _upfile, out string filePath, out string err)
        {
            filePath = "";
            err = "";
            // The limit is strictly below 102400 bytes, so a file of exactly 100 KiB is rejected.
            if (_upfile.ContentLength < 102400)
            {
                if (string.IsNullOrEmpty(_upfile.FileName))
                {
                    err = "无文件";
                    return false;
                }
                else
                {
                    string folder = "\\UploadFiles";
                    // The name is the id plus the time to the millisecond, e.g. id "12" at
                    // 14:30:15.123 gives "12_143015123".
                    string fileName = string.Format("{0}_{1}", title, DateTime.Now.ToString("HHmmssfff"));
                    // The extension is the text after the last dot in upper case, e.g. "photo.jpg"
                    // gives "JPG"; a name without a dot makes the whole name the extension.
                    string ext = _upfile.FileName.Substring(_upfile.FileName.LastIndexOf(".") + 1).ToUpper();
                    string fullName = string.Format("{0}.{1}", fileName, ext);
                    // This relative path is what gets stored in the database, e.g.
                    // "\UploadFiles\12_143015123.JPG".
                    filePath = string.Format("{0}\\{1}", folder, fullName);
                    string savePath;
                    if (ext == "JPG" || ext == "BMP" || ext == "GIF" || ext == "PNG")
                    {
                        // MapPath needs a virtual path, so backslashes become slashes before
                        // "/UploadFiles" is mapped to a physical folder.
                        folder = HttpContext.Current.Server.MapPath(folder.Replace('\\', '/'));
                        savePath = string.Format("{0}\\{1}", folder, fullName);
                        // The folder is created on first use.
                        if (!Directory.Exists(folder))
                            Directory.CreateDirectory(folder);
                        _upfile.SaveAs(savePath);
                        return true;
                    }
                    else
                    {
                        err = "支持格式：|jpg|gif|bmp|png";
                        return false;
                    }
                }
            }
            else
            {
                err = "文件大小不能超过100K";
                return false;
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
