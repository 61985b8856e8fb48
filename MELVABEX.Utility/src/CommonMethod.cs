/*
 * Static helpers shared across the program, in four groups: Unix-second time conversion, a salted
 * account/password digest, small file operations, and builders that return SQL text for message,
 * announcement, attendance, line and handler queries. Their output is text, so the caller must
 * execute it and bind any @UID or @name parameter it contains. A second group copies DataTable
 * rows into lists of anonymous { Value } or { Id, Value, Rate } objects. These rely on 1-based Id
 * columns or month numbers, and the six-argument SetValues reuses Sum to compute each row's
 * percentage. The last group splits delimited strings into longs, ints or dates and silently drops
 * pieces that do not parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public class CommonMethod
    {
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns>秒</returns>
        public static long GetTimeStamp()
        {
            // The epoch is built with an unspecified Kind, and subtracting it from UtcNow counts
            // whole UTC seconds since 1970.
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan ts = DateTime.UtcNow - unixEpoch;
            // Convert.ToInt64 rounds the fractional seconds to the nearest integer, with halves
            // going to the even neighbour, so 1.5 seconds becomes 2; it does not truncate.
            return Convert.ToInt64(ts.TotalSeconds);
        }
        /// <summary>
        /// 转换时间类型
        /// </summary>
        /// <param name="timeStamp">时间戳</param>
        /// <returns></returns>
        public static DateTime ParseTimeStamp(string timeStamp)
        {
            long t;

            // A null, empty or non-numeric input returns DateTime.MinValue as a sentinel rather
            // than throwing, so callers must test for that value.
            if (string.IsNullOrEmpty(timeStamp) || !long.TryParse(timeStamp, out t))
            {
                return DateTime.MinValue;
            }

            return ParseTimeStamp(t);
        }
        /// <summary>
        /// 转换时间类型
        /// </summary>
        /// <param name="timeStamp">时间戳</param>
        /// <returns></returns>
        public static DateTime ParseTimeStamp(long timeStamp)
        {
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The result is a UTC wall-clock time with Kind Unspecified, and it is not converted
            // to local time; 0 gives 1970-01-01 00:00:00. A value beyond the DateTime range makes
            // AddSeconds throw.
            DateTime t = unixEpoch.AddSeconds(timeStamp);
            return t;
        }
        /// <summary>
        /// 创建密码
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static string CombinePassword(string account, string password)
        {
            // The fixed prefix, the account and the password are concatenated in that order before
            // the ToMD5 string extension is applied. Changing the prefix or the order makes every
            // stored digest stop matching.
            string p = string.Format("SALT_PLACEHOLDER{0}{1}", account, password).ToMD5();
            return p;
        }
        /// <summary>
        /// 获取文件头部代码
        /// </summary>
        /// <param name="path">文件位置</param>
        /// <returns></returns>
        public static string GetFileHeadCode(string path)
        {
            // "FFFF" is what comes back when the file cannot be opened or is empty.
            string headCode = "FFFF";
            try
            {
                // Disposing the BinaryReader at the end of the using block also closes this
                // stream.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte buffer;
                byte buffer2;
                using (BinaryReader r = new BinaryReader(fs))
                {
                    buffer = r.ReadByte();
                    // Each byte is written as its decimal text with no padding, so bytes 0x50 and
                    // 0x4B give "80" + "75" = "8075", and the result can be two to six characters
                    // long.
                    headCode = buffer.ToString();
                    buffer2 = r.ReadByte();
                    headCode += buffer2.ToString();
                }
                return headCode;
            }
            catch
            {
                // If the first byte was read and the second read failed, the partial value is
                // returned here; a one-byte file holding 0x41 yields "65".
                return headCode;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="file"></param>
        public static void DeleteFile(string file)
        {
            // A missing path returns quietly, while a locked or protected file still throws from
            // File.Delete.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
        /// <summary>
        /// 系统时区 例：中8区
        /// </summary>
        /// <returns>8</returns>
        public static int GetTimeZone()
        {
            DateTime nowTime = DateTime.Now;
            DateTime utcTime = nowTime.ToUniversalTime();
            TimeSpan t = nowTime - utcTime;
            // Only the whole-hour part of the local offset is returned, so +05:30 gives 5 and
            // zones west of UTC give negative values such as -5.
            return t.Hours;
        }

        #region SQL语句

        /// <summary>
        /// 消息SQL语句
        /// </summary>
        /// <param name="type">类别</param>
        /// <param name="uids">操作人</param>
        /// <param name="state">状态值</param>
        /// <returns></returns>
        public static string SqlBulider(long type, List<long> uids, int? state = null)
        {
            // The text references @UID, and the caller must supply it as a command parameter when
            // running the query.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT ");
            sb.Append(@"(SELECT Count(*) as Count  FROM  MKF_Message   Where(AddBy = @UID or AddBy in (Select Idx from T_Org_Contacts where Phone = (Select PhoneNumber from Sys_C_User where UID = @UID) )) ");
            // A null list adds nothing; an empty list adds "Or 1=2", which matches no extra rows.
            if (uids != null)
            {
                if (uids.Count == 1)
                {
                    sb.AppendFormat(" Or (AddBy = {0})", uids[0]);
                }
                else if (uids.Count > 0)
                {
                    // Several ids are joined into an IN list, so [3, 7] produces " Or (AddBy in
                    // (3,7))".
                    sb.AppendFormat(@" Or (AddBy in ({0}))", string.Join(",", uids));
                }
                else
                {
                    sb.Append(@" Or 1=2 ");
                }
            }
            sb.AppendFormat(@" ) And Category = {0} ", type);
            if (state != null)
            {
                // The state filter is added only when a value is passed, and it is written into
                // the text as a plain number.
                sb.AppendFormat(@" AND State = {0} ", state);
            }
            sb.Append(@" Order by AddTime desc");
            return sb.ToString();
        }



        /// <summary>
        /// 消息SQL语句
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="addby">操作人</param>
        /// <returns></returns>
        public static string SqlBulider(string table, long addby)
        {
            var sb = new StringBuilder();
            sb.Append(@"SELECT ");
            sb.Append(@"* ");
            sb.Append(@"FROM ");
            // The table text is inserted verbatim. The WHERE clause below names MKF_Message
            // directly, so the FROM list must make that name resolvable.
            sb.AppendFormat(@"{0}", table);
            sb.Append(@" ,[T_Org_Contacts],[Sys_C_User] ");
            sb.Append(@"WHERE ");
            // These comma joins behave as inner joins, so a message appears only when its author's
            // user record has a phone number matching a contact.
            sb.Append(@" T_Org_Contacts.Phone = Sys_C_User.PhoneNumber AND MKF_Message.addby = Sys_C_User.UID ");
            sb.AppendFormat(@" AND  MKF_Message.addby = {0}", addby);
            sb.Append(@" Order by AddTime desc");
            return sb.ToString();
        }


        /// <summary>
        /// 公告SQL语句
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="where">条件</param>
        /// <returns></returns>
        public static string SqlBuliderMyServices(string table, string where)
        {
            var sb = new StringBuilder();
            sb.Append(@"SELECT ");
            sb.Append(@"* ");
            sb.Append(@"FROM ");
            sb.AppendFormat(@"{0}", table);
            sb.Append(@" where 1=1 ");
            // The condition is appended verbatim after "where 1=1", so it must begin with AND or
            // OR, for example " AND State = 1"; an empty string returns every row.
            sb.AppendFormat(@" {0}", where);
            sb.Append(@" Order by AddTime desc");
            return sb.ToString();
        }


        /// <summary>
        /// 公告SQL语句
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="addby">操作人</param>
        /// <returns></returns>
        public static string SqlBuliderCount(string table, long addby)
        {
            var sb = new StringBuilder();
            sb.Append(@"SELECT ");
            sb.Append(@"COUNT(*) as count");

            sb.Append(@" FROM ");
            sb.AppendFormat(@"{0}", table);
            // The filter also refers to MKF_Message.addby, whatever table name was passed in.
            sb.AppendFormat(@" where  MKF_Message.addby = {0}", addby);
            return sb.ToString();
        }


        /// <summary>
        /// 公告SQL语句
        /// </summary>
        /// <returns></returns>
        public static string SqlBuliderAssets()
        {
            var sb = new StringBuilder();
            sb.Append(@"SELECT ");
            sb.Append(@" Count(*) as count FROM ");
            // This counts articles whose author has a user record and a contact with the same
            // phone number; articles without both are not counted.
            sb.Append(@" [T_Class_Article]" + ",[Sys_C_User]," + "[T_Org_Contacts]  where T_Class_Article.AddBy = Sys_C_User.UID" + " and [T_Org_Contacts].Phone = [Sys_C_User].PhoneNumber");
            return sb.ToString();
        }


        /// <summary>
        /// 考勤SQL语句
        /// </summary>
        /// <returns></returns>
        public static string SqlBuliderTop()
        {
            var sb = new StringBuilder();
            sb.Append(@"select ");
            // TOP 20 caps the result at twenty joined attendance rows, matched to person records
            // by UID.
            sb.Append(@" top 20 ");

            sb.Append(@" T_HR_PersonInfo.AddDepartment, ");
            sb.Append(@" T_HR_PersonInfo.username,");
            sb.Append(@" T_HR_Attendance.UID,");
            sb.Append(@" T_HR_Attendance.[ClockIn],");
            sb.Append(@" T_HR_Attendance.[ClockOut],");
            sb.Append(@" T_HR_Attendance.[Age],");
            sb.Append(@" T_HR_Attendance.[Mark],");
            sb.Append(@" T_HR_Attendance.[AddTime],");
            sb.Append(@" T_HR_Attendance.[long],");
            sb.Append(@" T_HR_Attendance.[lat] ");
            sb.Append(@"FROM ");
            sb.Append(@" T_HR_Attendance,");
            sb.Append(@" [T_HR_PersonInfo]");
            sb.Append(@"WHERE ");

            sb.Append(@" T_HR_Attendance.UID = T_HR_PersonInfo.UID");
            return sb.ToString();
        }




        /// <summary>
        /// 考勤SQL语句
        /// </summary>
        /// <param name="category">名称</param>
        /// <returns></returns>
        public static string SqlBuliderLine(string category)
        {
            var sb = new StringBuilder();
            sb.Append(@"select ");

            sb.Append(@" T_Config_Line.Name, ");
            sb.Append(@" T_Config_Line.Tel,");
            sb.Append(@" T_Config_Line.Duration,");
            sb.Append(@" T_Config_Line.FirstDistance,");
            sb.Append(@" T_Config_Line.FirstTimes,");
            sb.Append(@" T_Config_Line.FirstDirection,");
            sb.Append(@" T_Config_Line.First,");
            sb.Append(@" T_Config_Line.FirstTel1,");
            sb.Append(@" T_Config_Line.FirstTel2,");
            sb.Append(@" T_Config_Line.FirstLongitude,");
            sb.Append(@" T_Config_Line.FirstLatitude,");
            sb.Append(@" T_Config_Line.SecondDistance,");
            sb.Append(@" T_Config_Line.SecondTimes,");
            sb.Append(@" T_Config_Line.SecondDirection,");
            sb.Append(@" T_Config_Line.[Second],");
            sb.Append(@" T_Config_Line.SecondTel1,");
            sb.Append(@" T_Config_Line.SecondTel2,");
            sb.Append(@" T_Config_Line.SecondLongitude,");
            sb.Append(@" T_Config_Line.SecondLatitude");
            sb.Append(@" FROM ");

            sb.Append(@" T_Config_Line");
            sb.Append(@" WHERE");

            // The category argument has no {0} slot here, so the text keeps the @name placeholder,
            // and the caller must bind it when executing.
            sb.AppendFormat(@" T_Config_Line.Name = @name", category);

            return sb.ToString();
        }



        /// <summary>
        /// 考勤SQL语句
        /// </summary>
        /// <param name="category">名称</param>
        /// <param name="sqlWhere">电话</param>
        /// <returns></returns>
        public static string SqlBuliderLine(string category, string sqlWhere)
        {
            var sb = new StringBuilder();
            sb.Append(@"select ");

            sb.Append(@" T_Config_Line.Name, ");
            sb.Append(@" T_Config_Line.Tel,");
            sb.Append(@" T_Config_Line.Duration,");
            sb.Append(@" T_Config_Line.FirstDistance,");
            sb.Append(@" T_Config_Line.FirstTimes,");
            sb.Append(@" T_Config_Line.FirstDirection,");
            sb.Append(@" T_Config_Line.First,");
            sb.Append(@" T_Config_Line.FirstTel1,");
            sb.Append(@" T_Config_Line.FirstTel2,");
            sb.Append(@" T_Config_Line.FirstLongitude,");
            sb.Append(@" T_Config_Line.FirstLatitude,");
            sb.Append(@" T_Config_Line.SecondDistance,");
            sb.Append(@" T_Config_Line.SecondTimes,");
            sb.Append(@" T_Config_Line.SecondDirection,");
            sb.Append(@" T_Config_Line.[Second],");
            sb.Append(@" T_Config_Line.SecondTel1,");
            sb.Append(@" T_Config_Line.SecondTel2,");
            sb.Append(@" T_Config_Line.SecondLongitude,");
            sb.Append(@" T_Config_Line.SecondLatitude");
            sb.Append(@" FROM ");

            sb.Append(@" T_Config_Line");
            sb.Append(@" WHERE");

            // Both values are placed inside single quotes after their quotes are doubled, so
            // O'Neil becomes 'O''Neil'. A null value formats as empty text, giving ''.
            sb.AppendFormat(@" T_Config_Line.Name = '{0}' and  T_Config_Line.Tel = '{1}'", EscapeSqlText(category), EscapeSqlText(sqlWhere));

            return sb.ToString();
        }
        /// <summary>
        /// 训导员SQL语句
        /// </summary>
        /// <param name="category">名称</param>
        /// <returns></returns>
        public static string SqlBuilderIn(string category)
        {
            var sb = new StringBuilder();
            sb.Append(@"SELECT * from View_Query_Page WHERE");
            // The name is quoted and escaped the same way as in SqlBuliderLine.
            sb.AppendFormat(@" F_Name = '{0}'", EscapeSqlText(category));

            return sb.ToString();
        }

        private static string EscapeSqlText(string value)
        {
            // Each single quote is doubled, which is how a literal quote is written inside a
            // quoted SQL string; null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion



        /// <summary>
        /// 数据表单行赋值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<object> SetValues(List<object> datas, DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Rows with a null Id are skipped, and their slots keep whatever the list already
                // held.
                if (dt.Rows[i]["Id"] != DBNull.Value)
                {
                    var index = Convert.ToInt32(dt.Rows[i]["Id"]);
                    decimal value = Convert.ToDecimal(dt.Rows[i]["MonCount"]);
                    // Id is 1-based, so Id 3 overwrites datas[2]. An Id below 1 or above the
                    // list's count throws, and a null MonCount makes Convert.ToDecimal throw. The
                    // list passed in is modified in place and then returned.
                    datas[index - 1] = new { Value = value };
                }
            }
            return datas;
        }


        /// <summary>
        /// 数据表单行赋值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<object> SetSortValues(List<object> datas, DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["Id"] != DBNull.Value)
                {
                    var index = Convert.ToInt32(dt.Rows[i]["Id"]);
                    decimal value = Convert.ToDecimal(dt.Rows[i]["Sort_Code"]);
                    // This works the same way as SetValues, except the value comes from Sort_Code.
                    datas[index - 1] = new { Value = value };
                }
            }
            return datas;
        }

        /// <summary>
        /// 数据表单行赋值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<object> SetValues(List<object> datas, DataTable dt, string coluname1, string coluname2)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][coluname1] != DBNull.Value)
                {
                    var obj = dt.Rows[i][coluname2];
                    var index = Convert.ToInt32(dt.Rows[i][coluname1]);
                    // A null value becomes 0 instead of throwing. Other values go through their
                    // string form and are parsed with the current culture's number format.
                    var value = obj == DBNull.Value ? 0 : Convert.ToDecimal(obj.ToString());
                    datas[index - 1] = new { Value = value };
                }
            }
            return datas;
        }
        /// <summary>
        /// 获取表单列和
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colu"></param>
        /// <returns></returns>
        public static decimal Sum(DataTable dt, string colu)
        {
            var result = 0M;
            foreach (DataRow dr in dt.Rows)
            {
                // Null cells are left out of the total, so an empty table or an all-null column
                // sums to 0.
                if (dr[colu] == DBNull.Value)
                    continue;
                result += Convert.ToDecimal(dr[colu].ToString());
            }
            return result;
        }
        /// <summary>
        /// 利用DataTable生成Json
        /// </summary>
        /// <param name="isFull">是否补全月</param>
        /// <param name="coluname1">字段1</param>
        /// <param name="coluname2">字段2</param>
        /// <param name="starTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns></returns>
        public static List<object> SetValues(DataTable dt, bool isFull, string coluname1, string coluname2, DateTime starTime, DateTime endTime)
        {
            var datas = new List<dynamic>();
            var sum = Sum(dt, coluname2);
            foreach (DataRow dr in dt.Rows)
            {
                if (dr[coluname1] != DBNull.Value)
                {
                    // The direct (int) cast needs the column to hold boxed Int32 values; a long or
                    // decimal column throws InvalidCastException.
                    var exValue = (int)dr[coluname1];
                    var obj = dr[coluname2];
                    var value = obj == DBNull.Value ? 0 : Convert.ToDecimal(obj.ToString());
                    // Rate is this row's share of the column total as a percentage with two
                    // decimals; value 25 and sum 200 give "12.50", and a zero sum gives "0.00".
                    datas.Add(new { Id = exValue, Value = value, Rate = (sum == 0 ? 0M : value / sum * 100).ToString("#0.00") });
                }
            }
            if (isFull)
            {
                var endMonth = endTime.Month;
                var starMonth = starTime.Month;
                var datass = new List<object>();
                // Only the Month parts are compared and years are ignored. March to June yields
                // Ids 3 to 6, while November to February yields an empty list. Rows whose Id falls
                // outside the range are dropped.
                for (int i = starMonth; i <= endMonth; i++)
                {
                    // The lambda reads Id from a dynamic item, and when an Id appears twice, Find
                    // takes the first row.
                    var data = datas.Find(index => Convert.ToInt32(index.Id) == i);
                    if (data == null)
                    {
                        // Missing months are filled with zero entries that have the same shape as
                        // real rows, so the result always has one item per month in order.
                        datass.Add(new { Id = i, Value = 0M, Rate = 0M.ToString("#0.00") });
                    }
                    else
                        datass.Add(data);
                }
                return datass;
            }
            return datas;
        }
        /// <summary>
        /// 利用Dataset的第一个table生成集合
        /// </summary>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        public static List<object> SetList(DataSet dataSet)
        {
            var datas = new List<object>();
            // A null DataSet, or one with no tables, gives an empty list. Only the first table is
            // read, and its "Key" and "Value" columns become Key and Name.
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                var dt = dataSet.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A null cell becomes an empty string through DBNull's ToString.
                    datas.Add(new { Key = dt.Rows[i]["Key"].ToString(), Name = dt.Rows[i]["Value"].ToString() });
                }
            }
            return datas;
        }

        /// <summary>
        /// 拆分数字
        /// </summary>
        /// <param name="str">数字字符串</param>
        /// <param name="split">分隔符</param>
        /// <returns></returns>
        public static List<long> GetLongs(string str, string split)
        {
            if (str == null)
            {
                return null;
            }
            // Each character of split counts as its own separator, so ",;" splits on either one.
            // Empty and non-numeric pieces are skipped, so "1,,x,3" gives [1, 3].
            var s = str.Split(split.ToCharArray());
            var list = new List<long>();
            long i;
            foreach (var ss in s)
            {
                if (long.TryParse(ss, out i))
                {
                    list.Add(i);
                }
            }

            return list;
        }

        /// <summary>
        /// 拆分数字
        /// </summary>
        /// <param name="str">数字字符串</param>
        /// <param name="split">分隔符</param>
        /// <returns></returns>
        public static List<int> GetInts(string str, string split)
        {
            if (str == null)
            {
                return null;
            }
            // Pieces outside the int range fail TryParse and are skipped like non-numeric text.
            var s = str.Split(split.ToCharArray());
            var list = new List<int>();
            int i;
            foreach (var ss in s)
            {
                if (int.TryParse(ss, out i))
                {
                    list.Add(i);
                }
            }

            return list;
        }

        /// <summary>
        /// 拆分时间
        /// </summary>
        /// <param name="str">时间字符串</param>
        /// <param name="split">分隔符</param>
        /// <returns></returns>
        public static List<DateTime> GetDateTimes(string str, string split)
        {
            if (str == null)
            {
                return null;
            }
            var s = str.Split(split.ToCharArray());
            var list = new List<DateTime>();
            DateTime i;
            foreach (var ss in s)
            {
                // Dates are parsed with the current culture, so text such as "03/04/2020" can be
                // read as different dates on different machines.
                if (DateTime.TryParse(ss, out i))
                {
                    list.Add(i);
                }
            }

            return list;
        }

    }
}
