/*
 * Represents one application user stored in the MySQL User_Main table and answers permission
 * questions for that user. An instance is built in one of three ways: from the signed-in identity
 * name, from a numeric Id (which loads login name, display name and role at once), or from a login
 * name and plain password that sys_Validate checks later. Passwords are compared and saved only
 * after Common.PasswordFromString has transformed them. Role rights come from the RoleFunc text on
 * user_Role: isRight caches them per instance, while isFunctionPass and getFunctionRight query
 * them again on every call. Methods without a user argument read Page.User and parse Identity.Name
 * as the numeric User_Main Id.
 */
using DBHelper;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Security;

namespace TORNEBEX.BLL
{
    public class UserInfo:System.Web.UI.Page
    {
        /// <summary>
        /// One helper per instance, bound to Glo.dbo_ConnectionString; every query in this class
        /// goes through it.
        /// </summary>
        DBHelper.MySql sqlHelper = new DBHelper.MySql(Glo.dbo_ConnectionString) {LogSource="" };
        /// <summary>
        /// Result of the last sys_Validate read. It starts false and keeps its previous value when
        /// no row matches the login name.
        /// </summary>
        bool mValidate = false;

        public UserInfo()
        {
            // Only U_Id is set here, so uid, UserId and RoleId keep their defaults; isRight on
            // such an instance would look up role 0.
            U_Id = User.Identity.Name;
        }
        //用用户Id获取
        public UserInfo(int uid)
        {
            // Loads UserId, UserName and RoleId by primary key. Rows[0] throws when no row has
            // this Id, and int.Parse throws on a NULL RoleId because DBNull.ToString() gives an
            // empty string.
            this.uid = uid;
            U_Id = uid.ToString();
            string strSQL = "Select User_Main.Id, UserId, UserName, RoleId From User_Main Where User_Main.Id=@id";
            MySqlParameter[] myPara = new MySqlParameter[]{
                new MySqlParameter("id",uid)
            };
            DataTable dt=sqlHelper.GetDataTable(strSQL, myPara);
            DataRow dr = dt.Rows[0];
            UserId = dr["UserId"].ToString();
            UserName = dr["UserName"].ToString();
            RoleId= int.Parse(dr["RoleId"].ToString());
        }
        //用用户名、口令获取
        public UserInfo(string strUserId, string strPwd)
        {
            // Only stores the credentials; nothing is read from the database until sys_Validate is
            // read.
            UserId = strUserId;
            pwd = strPwd;
        }
        public bool sys_Validate//登陆后的验证
        {
            get
            {
                // Each read runs the lookup again by login name. On a password match it fills
                // UserName, RoleId, U_Id and uid from the row, so later permission calls act for
                // this user.
                string strSQL = "Select Id, OrderId, UserId, UserName, RoleId, pwd From User_Main Where UserId=@userId";
                MySqlParameter[] myPara = new MySqlParameter[]{
                    new MySqlParameter("userId",UserId)
                };
                DataTable dt = sqlHelper.GetDataTable(strSQL, myPara);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // The stored value is compared with the transformed form of pwd. If the login
                    // name appears on more than one row, only the first row is used.
                    mValidate = dt.Rows[0]["pwd"].ToString() == Common.PasswordFromString(pwd);
                    if (mValidate)
                    {
                        UserName = dr["UserName"].ToString();
                        RoleId = int.Parse(dr["RoleId"].ToString());
                        U_Id = dr["Id"].ToString();
                        uid = int.Parse(dr["Id"].ToString());
                    }
                }

                return mValidate;
            }
        }

        /// <summary>*
        /// 用户权限
        /// </summary>
        List<string> UserRight { get; set; }//在内存保存的用户权限集合

        /// <summary>
        /// 检查功能权限是否启用
        /// </summary>
        /// <param name="funcId">功能名称</param>
        /// <returns>如果启用返回true, 反之为false</returns>
        public bool isRight(string funcId)
        {
            // RoleFunc is loaded on the first call and kept for the life of the instance, so later
            // role changes are not seen. The text is split on commas with no trimming, so funcId
            // must equal an entry exactly, spaces included.
            if (UserRight == null)
            {
                string strSQL = string.Format("Select RoleFunc From user_Role Where Id={0}", RoleId.ToString());
                string[] sList = sqlHelper.GetOneVal(strSQL).Split(',');//目录权限
                UserRight = new List<string>(sList);
            }


            return UserRight.Contains(funcId);
        }
        #region 类实例
        /// <summary>
        /// The user key as text: the identity name, the Id passed to the constructor, or the Id
        /// read during validation.
        /// </summary>
        public string U_Id { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        public int uid { get; set; }
        /// <summary>
        /// 用户登录名
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户口令
        /// </summary>
        public string pwd { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Key into user_Role. isRight reads RoleFunc through it.
        /// </summary>
        public int RoleId { get; set; }//角色

         public bool isManager { get; set; }//是否为管理员

        #endregion
        #region 类方法
         public bool AddNewUser()
        {
            // Inserts only when the login name is free and returns false without writing when any
            // row already has it. The SELECT * result serves as the schema, so the new row has
            // exactly User_Main's columns, and the columns not set below stay DBNull.
            string strSQL = "Select * From User_Main where UserId=@userId";
            MySqlParameter[] myPara = new MySqlParameter[]{
                new MySqlParameter("userId",this.UserId)
            };
            DataTable data = sqlHelper.GetDataTable(strSQL, myPara);
            if (data.Rows.Count > 0)
            {
                return false;
            }            
            DataRow newRow = data.NewRow();
            data.Rows.Add(newRow);

            newRow["UserId"] = this.UserId;
            newRow["UserName"] = this.UserName;
            // Stored in transformed form, the same form sys_Validate compares against.
            newRow["pwd"] = Common.PasswordFromString(this.pwd);

            sqlHelper.InsertDataBatch(data);
            return true;
        }
        /// <summary>
        /// 根据用户名、口令保存
        /// </summary>
        /// <param name="uid">用户名</param>
        /// <param name="strPwd">口令</param>
        /// <returns></returns>
        public bool Save_inipwd(string uid, string strPwd)
        {
            // Sets one user's stored password to the transformed strPwd, keyed by the Id passed as
            // text. The result is whatever ExecNonQuery reports.
            string strSQL = "Update user_Main Set pwd=@pwd WHERE id=@id";
            string npwd = Common.PasswordFromString(strPwd);
            MySqlParameter[] myPara = new MySqlParameter[]{
                new MySqlParameter("id",uid),
                new MySqlParameter("pwd",npwd)
            };
            return sqlHelper.ExecNonQuery(strSQL, myPara);
        }
        public bool Save_inipwd(int id, string strPwd)
        {
            // Same update keyed by an int Id. The password reset in SaveData uses this overload.
            string strSQL = "Update user_Main Set pwd=@pwd WHERE Id=@id";
            string npwd = Common.PasswordFromString(strPwd);
            MySqlParameter[] myPara = new MySqlParameter[]{
                new MySqlParameter("id",id),
                new MySqlParameter("pwd",npwd)
            };
            return sqlHelper.ExecNonQuery(strSQL, myPara);
        }
        

        //获取用户界面偏好的皮肤名称
        public string GetUserTheme()
        {
            // Throws FormatException when the identity name is not an integer, for example an
            // empty name on an anonymous request.
            return GetUserTheme(int.Parse(User.Identity.Name));
        }
        //根据用户Id获取其选择的主题
        public string GetUserTheme(int user)
        {
            // The inner join returns a theme only when the user's ThemeId matches a sys_Themes
            // row. strSql is reused as the out argument, so after the call it holds whatever the
            // helper writes there.
            string strSql = "Select href From user_Main a inner join sys_Themes b on a.ThemeId=b.Id Where a.Id=@id";
            MySqlParameter[] myPara = new MySqlParameter[] { new MySqlParameter("id", user) };
            return sqlHelper.GetOneVal(strSql, out strSql, myPara);
        }
        //获取用户界面偏好的皮肤列表
        public DataTable GetUserThemeList(int user)
        {
            // The right join keeps every sys_Themes row but attaches the user only to the theme
            // that matches its ThemeId, so only that row gets selected='true'. Example: themes A,
            // B, C with the user on B give null, 'true', null, ordered by OrderSame.
            string strSql = "Select Theme,href,case when userid is null then null else 'true' end selected From user_Main a right join sys_Themes b on a.ThemeId=b.Id And a.Id=@id order by b.OrderSame";
            MySqlParameter[] myPara = new MySqlParameter[] { new MySqlParameter("id", user) };
            return sqlHelper.GetDataTable(strSql, myPara);
        }
        public bool isFunctionPass(string FunId)
        {
            string err;
            return isFunctionPass(FunId, out err);
        }
        public bool isFunctionPass(string FunId, out string info)
        {
            return isFunctionPass(int.Parse(User.Identity.Name), FunId, out info);
        }
        public bool isFunctionPass(int uid, string FunId, out string info)
        {
            // Tests membership with LIKE on ',FunId,'. For FunId 9001 the pattern is '%,9001,%',
            // which matches ',9001,9002,' but not ',90010,'. The first and last entries therefore
            // match only when RoleFunc starts and ends with a comma.
            string strSql = "select Count(*) from user_Role r inner join user_Main m on r.Id=m.RoleId where m.Id=@user and r.RoleFunc like @funid";
            string funcId = string.Format(",{0},", FunId);
            MySqlParameter[] myPara = new MySqlParameter[]{
                new MySqlParameter("user",uid),
                new MySqlParameter("funid",'%' + funcId + '%')
            };
            string retVal = sqlHelper.GetOneVal(strSql, myPara);
            if (int.Parse(retVal) > 0)
            {
                info = "pass";
                return true;
            }
            else
            {
                // On denial, a new parameter list is built for a second query that fetches the
                // function's display name for the message.
                myPara = new MySqlParameter[]{
                    new MySqlParameter("funid",FunId)
                };
                strSql = "select funname from sys_function where funid=@funid";
                string strFunc = sqlHelper.GetOneVal(strSql, myPara);
                // info becomes the function name in brackets followed by a no-permission suffix.
                // If the name lookup finds nothing, the brackets hold whatever GetOneVal returned.
                info = string.Format("【{0}】无权限", strFunc);

                return false;
            }
        }
        public int getFunctionRight(string funcId)
        {
            return getFunctionRight(User.Identity.Name, funcId);
        }
        public int getFunctionRight(string user, string funcId)
        {
            // Returns the sum of RightNum over enabled Button or Function children of funcId that
            // the user's RoleFunc lists. Callers read the sum as bit flags (1 add, 2 delete, 4
            // update, 8 sort). Example: granted children with RightNum 1 and 4 give 5.
            string strSql = "select RoleFunc from user_Role r inner join user_Main m on r.Id=m.RoleId where m.Id=@user";
            MySqlParameter[] myPara = new MySqlParameter[]{
                    new MySqlParameter("user",user)
                };
            string roleFunc = sqlHelper.GetOneVal(strSql, out strSql, myPara);
            string funTypes = "Button,Function";
            // Turns Button,Function into 'Button','Function' for the IN clause.
            funTypes = "'" + funTypes.Replace(",", "','") + "'";
            myPara = new MySqlParameter[]{
                    new MySqlParameter("id",funcId),
                    new MySqlParameter("auth",roleFunc)
               };
            // FIND_IN_SET searches a plain comma list, so empty entries from leading or trailing
            // commas match nothing. ifnull turns the empty sum into 0, so int.Parse gets 0 when no
            // child matches.
            strSql = string.Format("select ifnull(sum(RightNum),0) from sys_Function where pId=@id And Enable=1 And FunType in ({0}) And FIND_IN_SET(FunId, @auth)", funTypes);
            return int.Parse(sqlHelper.GetOneVal(strSql, myPara));
        }
        public DataRow get_user_Main(int Id)
        {
            // Returns the whole row for Id. Rows[0] throws when no row has that Id.
            string strSQL = "select * from user_Main where id=@id";
            MySqlParameter[] myPara = new MySqlParameter[]{
                            new MySqlParameter("id",Id)
                    };
            DataTable dt = sqlHelper.GetDataTable(strSQL, myPara);
            return dt.Rows[0];
        }


        #endregion
    }
}
