using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using System.Data;
using System.IO;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using NHibernate.Criterion;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json;
using System.Text;
using NPOI.HSSF.UserModel;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// 将用户添加为员工
        /// </summary>
        /// <returns></returns>
        public ActionResult AddStaff(string args)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            Staff jpentity = JsonHelper.JsonToEntity<Staff>(args);
            jpentity.UpdateBy = GetCurrentUser().Name;
            if (jpentity.State.ToString() == "0")
            {
                return Json(_staffBO.SaveAdd(jpentity));
            }
            else
            {
                return Json(_staffBO.SaveUpdate(jpentity));
            }

        }
        public ActionResult AddStaffByGrid(string id)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            var a = JsonHelper.JsonToEntity<List<GridSubmitData>>(id);
            var res = _staffBO.AddStaffByGrid(a);
            return Json(new { flag = res, message = "" });
        }

        /// <summary>
        /// 添加员工信息时自动将用户信息与员工信息联系起来
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult UpdateUserWithStaffInfo(string args)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            Staff jpentity = JsonHelper.JsonToEntity<Staff>(args);
            User us = _staffBO.UpdateUserWithStaffInfo(jpentity.Id);
            us.Staff = jpentity;
            if (_userBO.SaveOrUpdate(us))
            {
                return null;
            }
            else
            {
                return Json(new { success = false, message = "更改失败" });
            }
        }

        #region "查询学生基础信息"
        /// <summary>
        /// 查询学生基础信息
        /// </summary>
        /// <returns></returns>
        public ActionResult Student_Data_Select()
        {
            string[] names = { "StudentID", "StudentName" };
            Type[] types = { typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GETSTUDENT", out a, 1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[3].Value)
            });
        }
        #endregion
        #region "查询学生基础信息(女)"
        /// <summary>
        /// 查询学生基础信息(女)
        /// </summary>
        /// <returns></returns>
        public ActionResult QueryGirlStudentInfo()
        {
            string[] names = { "StudentID", "StudentName" };
            Type[] types = { typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GET_GIRLSTUDENTINFO", out a, 1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[3].Value)
            });
        }


        #endregion
        #region "查询员工基础信息"
        /// <summary>
        /// 查询员工基础信息
        /// </summary>
        /// <returns></returns>
        public ActionResult Employee_Data_Select()
        {
            string[] names = { "DepartmentName", "Name" };
            Type[] types = { typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GETEMPLOYEE", out a, 1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[3].Value)
            });
        }
        public ActionResult QueryStaffInfo()
        {
            //start,limit
            QueryCondition qc = QueryConditionBuilder.Build<StaffDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(StaffDTO)));
            int start = Convert.ToInt32(Request.Params["start"]);
            int limit = Convert.ToInt32(Request.Params["limit"]);
            int end = limit + start;
            SqlCommand sql = new SqlCommand(" select * from (select ROW_NUMBER() OVER(order by Sort) AS rownumber,* from VIEW_STAFFINFO where 1=1 "
                + SqlCommand.GenerateWhereCondition(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(StaffDTO))) + ") as a where rownumber> "
                + start + " and rownumber<=" + end);
            var list = _staffBO.GetStaffInfo(sql);
            SqlCommand sql1 = new SqlCommand("  select count(*) from VIEW_STAFFINFO where 1=1 "
                + SqlCommand.GenerateWhereCondition(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(StaffDTO))));
            int n = _staffBO.getCount(sql1);
            return Json(new { success = true, data = list, total = n });
        }


        #endregion
        #region "查询单条学生信息"
        public ActionResult GetStudentData()
        {
            /*start,limit*/
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            IDbDataParameter[] a = null;
            // The student shown is the one the student-payment pieces (FinancialAffairsController.StudentFees) work on.
            Session[Constant.SESSION_KEY_STUDENT_ID] = Request.Params["id"];
            var dt = mapper.RunProcedure("SP_GET_STUDENT_INFO", out a, Request.Params["id"]);
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return Json(new
            {
                success = true,
                data = ds.Tables[0]
            });
        }
        #endregion
        #region "查询单条学生(女)信息"
        public ActionResult GetStudentInfo(string id)
        {
            /*start,limit*/
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GET_GIRLSTUDENT_INFO", out a, id);
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return Json(new
            {
                success = true,
                data = ds.Tables[0]
            });
        }
        #endregion
        #region "查询单条员工信息"
        public ActionResult GetEmployeeInfo(string id)
        {
            SqlCommand sql = new SqlCommand(@"select * from VIEW_STAFFINFO where StaffId='" + (id ?? "").Replace("'", "''") + "'");
            var list = _staffBO.GetStaffInfo(sql);
            return Json(new { success = true, data = list });
        }
        #endregion
        #region "学生信息处理"
        #region "更新学生信息"
        public ActionResult UpdateStudentInfo(string args)
        {
            VStudent jpentity = JsonHelper.JsonToEntity<VStudent>(args);
            int n = _studentBO.UpdateStudent(jpentity);
            return Json(n == 1 ? new { success = true, message = "操作成功!" } : new { success = false, message = "操作失败!" });
        }
        #endregion
        #region "更新学生事件信息"
        public ActionResult UpdateEventInfo(string args)
        {
            string staffid = GetCurrentUser().Staff.Id;
            Event jpentity = JsonHelper.JsonToEntity<Event>(args);
            jpentity.CreateTime = DateTime.Now;
            jpentity.CreateBy = GetCurrentUser().Name;
            jpentity.UpdateTime = DateTime.Now;
            jpentity.UpdateBy = GetCurrentUser().Name;
            jpentity.Remark = "OK" + jpentity.RegistNum + jpentity.Prize;
            if (jpentity.Staff == null)
            {
                jpentity.Staff = _staffBO.Get(staffid);
            }
            //判断是否重复录入
            object[] condition = { jpentity.Student.Id, jpentity.GameType.Id };
            if (_eventBO.FindByCondition<Event>("[Event].Student.Id=? And [Event].GameType.Id=?", condition).Count() > 0)
            {
                return Json(new { success = false, message = "重复录入!" });
            }
            if (_eventBO.SaveOrUpdate(jpentity))
            {
                return Json(new { success = true, message = "新增成功!" });
            }
            else
            {
                return Json(new { success = false, message = "新增失败!" });
            }
        }
        #endregion
        #region "更新男生信息"
        public ActionResult UpdateStudentInfoT(string args)
        {
            VSTUDENT_T jpentity = JsonHelper.JsonToEntity<VSTUDENT_T>(args);
            var list = _studentJTBO.FindByCondition<VSTUDENT_T>("[VSTUDENT_T].Id=?", jpentity.Id);
            if (list != null)
            {
                _studentJTBO.SaveUpdate<VSTUDENT_T>(ref jpentity);
                return Json(new { success = true, message = "操作成功!" });
            }
            return Json(new { success = false, message = "操作失败!" });
        }
        #endregion
        #region "更新女生信息"
        public ActionResult UpdateGirlInfoT(string args)
        {
            AllGirlStudentInfor jpentity = JsonHelper.JsonToEntity<AllGirlStudentInfor>(args);
            var list = _studentJTBO.FindByCondition<AllGirlStudentInfor>("[AllGirlStudentInfor].Id=?", jpentity.Id);
            if (list != null)
            {
                _studentJTBO.SaveUpdate<AllGirlStudentInfor>(ref jpentity);
                return Json(new { success = true, message = "操作成功!" });
            }
            return Json(new { success = false, message = "操作失败!" });
        }
        #endregion
        #region "更新员工信息"
        public ActionResult UpdateStaffInfo(string args)
        {
            Staff jpentity = JsonHelper.JsonToEntity<Staff>(args);
            int n = _staffBO.UpdateStaffInfo(jpentity);
            return Json(n == 1 ? new { success = true, message = "操作成功!" } : new { success = false, message = "操作失败!" });
        }
        #endregion
        #endregion
        #region "部门主页面"
        #region "部门面板"
        public ActionResult DepartmentTreePanel()
        {
            return View();
        }
        #region "树状列表"
        public ActionResult DepartListByTree()
        {
            SectDepartment sd = null;
            if (Request.Params["id"] == null || Request.Params["id"].Equals(""))
            {
                sd = _departmentBO.GetSectDepar();
            }
            else
            {
                sd = _departmentBO.Get(Request.Params["id"]);
            }
            QueryCondition qc = new QueryCondition();
            qc.QueryOption.QueryMode = QueryMode.Hierarchical;
            qc.QueryOption.PagingInfo.PageSize = 1000;
            qc.QueryOption.AddSortProperty("OrderIndex", true);
            IList<SectDepartment> childDep = _departmentBO.FindByCondition("[SectDepartment].Guid=? OR SectDepartment.ParentId=?", sd.Id, sd.Id, qc);
            List<Ext_Tree> trees = new List<Ext_Tree>();
            trees.Add(new Ext_Tree { id = sd.Id, text = sd.Name, children = new List<Ext_Tree>() });
            DealDepartmentTree(trees[0], childDep);
            return Json(trees, JsonRequestBehavior.AllowGet);

        }
        #endregion
        #endregion
        public ActionResult DepartmentGridPanel()
        {
            return View();
        }

        public ActionResult GetStaff()
        {
            object[] id = { Request.Params["id"] };
            IList<Staff> list = _staffBO.FindByCondition("[Staff].Department.Id=?", id);
            return Json(list);
        }

        public ActionResult GetDepartment(string id)
        {
            SectDepartment dep = _departmentBO.Get(id);
            return Json(dep);
        }
        #endregion

        public ActionResult GetQueryStaffState()
        {
            string fenzhi = (string)Request.Params["FenZhi"];
            QueryCondition qc = new QueryCondition();
            qc.QueryOption.PagingInfo.PageSize = 1000;
            qc.QueryOption.AddSortProperty("OrderIndex", true);

            qc.QueryOption.QueryMode = QueryMode.Hierarchical;

            string cbselectid = Request.Params["cbselectid"];
            if (cbselectid == null || cbselectid.Equals(""))
            {
                //部门
                cbselectid = _departmentBO.GetSectDepar().Id;
            }
            IList<Staff> list = new List<Staff>();
            string filter = QueryConditionBuilder.AddFilterString(cbselectid, Guid.NewGuid().ToString(), @"{ ""Staff.Department.Guid"":{ ""Matching"":""Exactly"", ""In"":[{ ""Name"":""fcccbd89-cb47-4f76-86ec-a62185ff7adf"", ""Value"":""fcccbd89-cb47-4f76-86ec-a62185ff7adf"" },{ ""Name"":""Name"", ""Value"":""Name"" }]}}");

            qc = QueryConditionBuilder.Build(filter);
            if (fenzhi == "1")
            {
                list = _staffBO.FindAll<Staff>(qc);
            }
            else if (fenzhi == "2")
            {
                qc.QueryOption.QueryMode = QueryMode.Normal;
                string sectname = _departmentBO.Get(cbselectid).Name;
                IList<Staff> list1 = _staffBO.FindByCondition<Staff>("[Staff].Department.Name=?", sectname);

                string m = "%党总支药学生物系%";

                string n = "%研究生%";

                object[] o = { String.Format(m), String.Format(n) };

                IList<Staff> list2 = _staffBO.FindByCondition<Staff>("Like([Staff].Department.Path),Like([Staff].Department.Path)", o);
                foreach (var i in list1)
                {
                    list2.Add(i);
                }

                return Json(list2);
            }
            else
            {
                qc.QueryOption.QueryMode = QueryMode.Normal;
                string fatherguid = _departmentBO.Get(cbselectid).ParentId;
                IList<Staff> list1 = _staffBO.FindByCondition<Staff>("[Staff].Department.Id=?", fatherguid);

                string m = "%党总支药学生物系%";

                string n = "%研究生%";

                object[] o = { String.Format(m), String.Format(n) };

                IList<Staff> list2 = _staffBO.FindByCondition<Staff>("Like([Staff].Department.Path),Like([Staff].Department.Path)", o);
                foreach (var i in list1)
                {
                    list2.Add(i);
                }
                return Json(list2);
            }

            return Json(list);
        }

        #region  "学生报奖情况管理"

        /// <summary>
        /// 获取学生报奖情况
        /// </summary>
        /// <returns></returns>
        public ActionResult Student_Reward_Select()
        {

            string[] names = { "GameTypeOneName", "GameTypeTwoName", "GameTypeName", "RankName", "PrizeLevelName", "StuName", "Usernum", "DepartmentName", "ManageName" };
            Type[] types = { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GETSTUDENT_REWARD", out a, 1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[3].Value)
            });
        }

        #endregion

        #region  "学生基本信息条件查询接口"

        public ActionResult QueryStudentInfoByTj(string args)
        {

            string[] names = { "StuName", "Usernum", "DepartmentName", "ManageName", "Type" };
            Type[] types = { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            string Type = (string)Request.Params["Staff1"];
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GET_STUDENT_INFOBYTJ", out a, "'" + Type + "'", 1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[4].Value)
            });

        }

        #endregion

        #region  "创新工程-大学生年度创新人物评选申报点击申报跳转"

        public ActionResult ToDeclare(string args)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            QueryCondition qc = QueryConditionBuilder.Build<VStaffRewardDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(VStaffRewardDTO)));
            qc.QueryOption.QueryMode = QueryMode.Normal;
            IList<VStaffReward> list = _vstaffrewardBO.FindAll<VStaffReward>(qc);
            return Json(list);
        }

        #endregion

        #region  "创新工程-大学生年度创新人物评选申报多选申报"

        public ActionResult Declare(string args)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            Staff staff = _staffBO.Get(GetCurrentUser().Staff.Id);
            AnnualPerson annualperson = null;
            IList<Event> list = JsonHelper.JsonToEntity<List<Event>>(args);
            foreach (var item in list)
            {
                Student stu = _stuBO.GetStudent(item.Student.Id);
                annualperson = _annualpersonBO.Get(stu);
                if (annualperson == null)
                {
                    annualperson = new AnnualPerson();
                    annualperson.Department = staff.Department;
                    annualperson.Sect = staff.Department.Sect;
                    if (item.Student.Code.Length > 2)
                    {
                        annualperson.StartYear = string.Format("20{0}", item.Student.Code.Substring(0, 2));
                    }

                    #region "附件照片上传"

                    string Files = (string)Request.Params["Files"];
                    // Only a photo in the upload folder (/Uploads/, where attachments are uploaded) is read.
                    if (System.IO.File.Exists(Server.MapPath(Files))
                        && System.IO.Path.GetFullPath(Server.MapPath(Files)).StartsWith(System.IO.Path.GetFullPath(Server.MapPath("/Uploads/")).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        //把照片读进二进制
                        annualperson.EnclosurePhoto = System.IO.File.ReadAllBytes(Server.MapPath(Files));
                    }

                    #endregion
                    annualperson.Name = stu.Name;
                    annualperson.Idcard = stu.Idcard;
                    annualperson.Stu = stu;
                    _annualpersonBO.Save(annualperson);
                }
            }
            return Json(1);
        }

        #endregion

        #region "岗位设置"
        public ActionResult QueryPostInfo()
        {
            QueryCondition qc = QueryConditionBuilder.Build<PostDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(PostDTO)));

            IList<Post> list = _postBo.FindAll<Post>(qc);
            return Json(list);
        }

        public ActionResult GetPostInfo(string id)
        {
            Post post = _postBo.Get(id);

            return Json(post);
        }

        public ActionResult PostInfo()
        {
            return View();
        }

        public ActionResult DeletePostInfo()
        {
            string arg = (string)Request.Params["args"];
            char[] ch = { '[', '{', '}', ']' };
            string data = arg.Trim(ch);
            string[] newdata = data.Split(',');//得到每个item的集合


            int k = 0;
            for (int j = 0; j < newdata.Length; j++)
            {
                newdata[j] = newdata[j].Replace("\"", "").Trim(ch);//替换掉双引号
                newdata[j] = newdata[j].ToString().Substring(3, 32);
                Post post = _postBo.Get(newdata[j]);
                if (_postBo.Delete(post))
                {
                    k = k + 1;
                }
            }
            
            if (k == newdata.Length)
            {
                ResultInfo result = new ResultInfo();
                result.Message = "删除成功";
                result.Success = true;
                return Json(result);
            }
            else
            {
                ResultInfo result = new ResultInfo();
                result.Message = "删除失败！";
                result.Success = false;
                return Json(result);
            }
           

 
        }

       
        
        public ActionResult UpdatePostInfo(string id)
        {
            Post json = JsonHelper.JsonToEntity<Post>(id);
            if (_postBo.SaveOrUpdate(json))
            {
                ResultInfo result = new ResultInfo();
                result.Message = "操作成功！";
                result.Success = true;
                return Json(result);  
            }
            else
            {
                ResultInfo result = new ResultInfo();
                result.Message = "操作失败，请重试！";
                result.Success = false;
                return Json(result);       
            }
        }

        #endregion

        #region "创新工程-大学生年度创新人物评选"

        public ActionResult DeclareQuery(string args)
        {

            string[] names = { "StuName", "Usernum", "DepartmentName", "ManageName", "Code", "EnclosureName", "Remark", "CheckResult", "CheckName", "idea", "Idcard" };
            Type[] types = { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
            int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
            int idcard = 0;
            if (args != null)
            {
                 idcard = Int32.Parse(args);
            }
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GET_STUDENT_Declare", out a,idcard,  1, pageIndex, pageSize);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[4].Value)
            });

        }

        #endregion

        #region "岗位员工"


        public ActionResult QueryPostStaff()
        {
            QueryCondition qc = QueryConditionBuilder.Build<PostStaffDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(PostStaffDTO)));
            qc.QueryOption.QueryMode = QueryMode.Normal;
            
            IList<PostStaff> poststaff = _poststaffBO.FindAll<PostStaff>(qc);
            return Json(poststaff);
        }

        public ActionResult DeletePostStaff()
        {
            string arg = (string)Request.Params["args"];
            char[] ch = { '[', '{', '}', ']' };
            string data = arg.Trim(ch);
            string[] newdata = data.Split(',');//得到每个item的集合


            int k = 0;
            for (int j = 0; j < newdata.Length; j++)
            {
                newdata[j] = newdata[j].Replace("\"", "").Trim(ch);//替换掉双引号
                newdata[j] = newdata[j].ToString().Substring(3, 32);
                PostStaff post = _poststaffBO.Get(newdata[j]);
                if (_poststaffBO.Delete(post))
                {
                    k = k + 1;
                }
            }

            if (k == newdata.Length)
            {
                ResultInfo result = new ResultInfo();
                result.Message = "删除成功";
                result.Success = true;
                return Json(result);
            }
            else
            {
                ResultInfo result = new ResultInfo();
                result.Message = "删除失败！";
                result.Success = false;
                return Json(result);
            }



        }


        public ActionResult UpdatePostStaff(string id)
        {
            objectStore.Add(Consts.KEY_CURRENT_USER, GetCurrentUser());
            PostStaff json = JsonHelper.JsonToEntity<PostStaff>(id);
            if (_poststaffBO.SaveOrUpdate(json))
            {
                ResultInfo result = new ResultInfo();
                result.Message = "操作成功！";
                result.Success = true;
                return Json(result);
            }
            else
            {
                ResultInfo result = new ResultInfo();
                result.Message = "操作失败，请重试！";
                result.Success = false;
                return Json(result);
            }
        }

        public ActionResult PostStaffInfo()
        {
            return View();
        }

        #endregion

        #region "导入大学生业务补助表"

        public ActionResult ExcelInport()
        {
            string filter = Request.Params["args"];
            StirngBuilder build = new StirngBuilder(filter);
            if (build.Contains("Files") == true)
            {
                if (System.IO.File.Exists(Server.MapPath(build.GetValue("Files"))))
                {

                    string ExcelPath = Server.MapPath(build.GetValue("Files"));
                    string strConn;
                    strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ExcelPath + ";" + "Extended Properties='Excel 8.0;IMEX=1;HDR=Yes;'";
                    System.Data.OleDb.OleDbConnection myConn;
                    myConn = new System.Data.OleDb.OleDbConnection(strConn);
                    string strCom = " SELECT * FROM  [Sheet1$C5:B20]  ";
                    myConn.Open();
                    System.Data.OleDb.OleDbDataAdapter myCommand = new System.Data.OleDb.OleDbDataAdapter(strCom, myConn);
                    System.Data.DataSet myDataSet = new System.Data.DataSet();
                    myCommand.Fill(myDataSet);
                    myConn.Close();
                    int length = myDataSet.Tables[0].Columns.Count;
                    int count = myDataSet.Tables[0].Rows.Count;
                    int j = 0;
                    string[] a = new string[length * count];
                    for (int i = 0; i < count; i++)
                    {
                        j = 0;
                        while (j < length)
                        {
                            a[i * length + j] = myDataSet.Tables[0].Rows[i][j].ToString();
                            if (j == 0)
                            {

                            }
                            else if (j == 1)
                            {
                                foreach (byte y in System.Text.Encoding.Unicode.GetBytes(a[i * length + j - 1]))
                                {
                                    Response.Write("<script type='text/javascript'>alert('" + Convert.ToString(y) + "')</script>");

                                }

                            }
                            j++;
                        }
                    }
                    return Json(new { success = true, TotalProperty = a.Length / length, result = a });

                }
                else
                {
                    return Json(new { success = false, message = "操作错误！" });
                }
            }
            else
            {
                return Json(new { success = false, message = "操作错误！" });
            }
        }
        #endregion

        #region "学生稿酬发放"

        public ActionResult RMBSendInfo()
        {
            return View();
        }
        #endregion

        #region "学生获奖详细信息"
        public ActionResult SectRootNodeList()
        {
            QueryCondition qc = new QueryCondition();
            qc.QueryOption.QueryMode = QueryMode.Normal;
            IList<SectDepartment> sectDepartment = _departmentBO.FindAll(qc);
            List<object> objArray = new List<object>();
            var result = new
            {
                success = true,
                data = objArray
            };
            foreach (SectDepartment dpt in sectDepartment)
            {
                if (dpt.ParentId != null && dpt.ParentId != "" && dpt.ParentId.Equals("-1"))
                {
                    var dptObj = new
                    {
                        id = dpt.Id,
                        text = dpt.Name
                    };
                    objArray.Add(dptObj);
                }
            }
            return Json(result);
        }

        public ActionResult SpotItemsRootNodeList()
        {
            QueryCondition qc = QueryConditionBuilder.Build<GameTypeDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(GameTypeDTO)));
            qc.QueryOption.QueryMode = QueryMode.Normal;
            IList<GameType> gameTypes = _gameBO.FindAll(qc);
            List<object> arrayObj = new List<object>();
            var result = new
            {
                success = true,
                data = arrayObj
            };
            foreach (GameType gtt in gameTypes)
            {

                var dptObj = new
                {
                    id = gtt.Id,
                    text = gtt.Name
                };
                arrayObj.Add(dptObj);

            }
            return Json(result);
        }

        public ActionResult QueryStudentDetailedInfo()
        {
            QueryCondition qc = QueryConditionBuilder.Build<VEventDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(VEventDTO)));
            qc.QueryOption.QueryMode = QueryMode.Normal;
            qc.QueryOption.AddSortProperty("Id", true);
            IList<VEvent> vevents = _veventBO.FindAll(qc);

            int pageNum = Convert.ToInt32(Request.Params["start"]) / Convert.ToInt32(Request.Params["limit"]);
            int pagesize = Convert.ToInt32(Request.Params["limit"]);

            int eventnum = vevents.Count;

            List<object> listObj = new List<object>();
            var objs = new
            {
                success = true,
                data = listObj,
                pageNum=pageNum,
                total = eventnum
            };

            int startNum = 0;
            int endNum = 0;
            int rowIndex = 0;
            if (pageNum == 0)
            {
                startNum = 0;
            }
            
            foreach(VEvent eve in vevents){
                startNum = pageNum * pagesize;
                endNum = startNum + pagesize;
                if (rowIndex++ >= startNum && rowIndex <= endNum)
                {
                    VStudent student = eve.Student;
                    if (student != null)
                    {
                        string department = student.Sect + student.Department;
                        var eveObj = new
                        {
                            id = eve.Id,
                            stuId = student.Id,
                            stuName = student.Name,
                            ssdept = department,
                            gameTypeName = eve.GameTypeName,
                            prizeLevel = eve.PrizeLevelName,
                            rankName = eve.RankName,
                            sortNum = eve.SortNum,
                            studyYear = eve.StudyYearName,
                            registNum = eve.RegistNum,
                            registCheckFlag = eve.RegistCheckFlag,
                            prize = eve.Prize,
                            prizeCheckFlag = eve.PrizeCheckFlag,
                            state = eve.State,
                            remark = eve.Remark
                        };
                        listObj.Add(eveObj);
                    }
                }
            }

            return Json(objs);
        }

        public ActionResult SpotItmesSelectOption()
        {
            if (Request.Params["cbValue"] != null)
            {
                string gids = Request.Params["cbValue"].ToString();
                QueryCondition qc = new QueryCondition();
                qc.QueryOption.QueryMode = QueryMode.Normal;
                IList<GameType> gametypeone = _gameBO.FindAll<GameType>(qc);
                List<object> arrayObj = new List<object>();
                var result = new
                {
                    success = true,
                    data = arrayObj
                };
                foreach (GameType gtOne in gametypeone)
                {
                    if (gtOne.ParentId != null && gtOne.ParentId != "" && gtOne.ParentId == gids)
                    {
                        var gameOneObj = new
                        {
                            id = gtOne.Id,
                            text = gtOne.Name,
                            leaf = false,
                            children = new List<object>()
                        };
                        arrayObj.Add(gameOneObj);
                    }
                }

                foreach (var OneObj in arrayObj.ToList())
                {

                    QueryCondition qcs = new QueryCondition();
                    qcs.QueryOption.QueryMode = QueryMode.Normal;
                    IList<GameType> gametypetwo = _gameBO.FindAll<GameType>(qcs);
                    foreach (GameType gtTwo in gametypetwo)
                    {
                        if (gtTwo.ParentId != null && gtTwo.ParentId != "")
                        {
                            if (gtTwo.ParentId == ((dynamic)OneObj).id)
                            {
                                var gameTwoObj = new
                                {

                                    text = gtTwo.Name,
                                    value = gtTwo.Id
                                };
                                ((dynamic)OneObj).children.Add(gameTwoObj);

                            }
                        }
                    }
                    if (((dynamic)OneObj).children.Count == 0)
                    {
                        arrayObj[arrayObj.IndexOf(OneObj)] = new { id = ((dynamic)OneObj).id, text = ((dynamic)OneObj).text, leaf = true, children = (List<object>)null };
                    }
                }
                return Json(result);
            }
            else
            {
                QueryCondition qc = QueryConditionBuilder.Build<GameTypeDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(GameTypeDTO)));
                qc.QueryOption.QueryMode = QueryMode.Normal;
                IList<GameType> gametypeone = _gameBO.FindAll(qc);
                List<object> arrayObj = new List<object>();
                var result = new
                {
                    success = true,
                    data = arrayObj
                };
                foreach (GameType gtOne in gametypeone)
                {

                    if (gtOne.ParentId != null && gtOne.ParentId != "" && gtOne.ParentId == "402881e54dd5d72f014dd5fb97340005")
                    {
                        var gameOneObj = new
                        {
                            id = gtOne.Id,
                            value = gtOne.Id,
                            text = gtOne.Name,
                            leaf = false,
                            children = new List<object>()
                        };
                        arrayObj.Add(gameOneObj);
                    }
                }

                foreach (var OneObj in arrayObj.ToList())
                {

                    QueryCondition qcs = QueryConditionBuilder.Build<GameTypeDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(GameTypeDTO)));
                    qcs.QueryOption.QueryMode = QueryMode.Normal;
                    IList<GameType> gametypetwo = _gameBO.FindAll(qcs);
                    foreach (GameType gtTwo in gametypetwo)
                    {
                        if (gtTwo.ParentId != null && gtTwo.ParentId != "")
                        {
                            if (gtTwo.ParentId == ((dynamic)OneObj).id)
                            {
                                var gameTwoObj = new
                                {

                                    text = gtTwo.Name,
                                    value = gtTwo.Id
                                };
                                ((dynamic)OneObj).children.Add(gameTwoObj);

                            }
                        }
                    }
                    if (((dynamic)OneObj).children.Count == 0)
                    {
                        arrayObj[arrayObj.IndexOf(OneObj)] = new { id = ((dynamic)OneObj).id, value = ((dynamic)OneObj).value, text = ((dynamic)OneObj).text, leaf = true, children = (List<object>)null };
                    }
                }
                return Json(result);
            }
        }

        #endregion

        #region "基础课赛项获奖学生明细"

        public ActionResult QueryFundamentalList()
        {
            QueryCondition qc = QueryConditionBuilder.Build<VEventDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(VEventDTO)));
            qc.QueryOption.QueryMode = QueryMode.Normal;
            qc.QueryOption.AddSortProperty("Id", true);

            #region 加入查询年份
            if (Request.Params["yearvalue"] != null && Request.Params["yearvalue"] != "")
            {
                string val = Request.Params["yearvalue"].ToString();
                qc.Criterions.Add(Expression.Like("StudyYear", val));

            }
            #endregion

            IList<VEvent> vevents = _veventBO.FindAll(qc);

            int startNum = Convert.ToInt32(Request.Params["start"]);
            int pageIndex = Convert.ToInt32(Request.Params["start"]) / Convert.ToInt32(Request.Params["limit"]) + 1;
            int pagesize = Convert.ToInt32(Request.Params["limit"]);

            int eventnum = vevents.Count;

            List<object> listObj = new List<object>();


            int pageNum = 0;
            if (eventnum % pagesize == 0)
            {
                pageNum = eventnum / pagesize;
            }
            else
            {
                pageNum = (eventnum / pagesize) + 1;
            }


            if (startNum > eventnum)
            {
                pageIndex = pageNum;
            }

            string[] names = 
                    {
                        "Id","GameTypeName","StudyYearName","RankName","CtsZnum","Name","Code",
                        "CommentName","PrizeLevelName","SortNum","TsSort","TsName","Gender",
            };
            Type[] types = { 
                                typeof(string),typeof(string),typeof(string),
                                typeof(string),typeof(int),typeof(string),typeof(string),typeof(string),
                                typeof(string),typeof(int),typeof(int),typeof(string),
                                typeof(string)
                            };
            Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
            int gametypeone;
            int gametypetwo;
            string yearvalue;
            if (Request.Params["gametypeoneName"] != "" || Request.Params["gametypetwoName"] != "" || Request.Params["yearvalue"] != "")
            {
                if (Request.Params["gametypeoneName"] != "")
                 {
                    gametypeone = Convert.ToInt32(Request.Params["gametypeoneName"]);
                    gametypetwo = 0;
                }
                else if (Request.Params["gametypetwoName"] != "")
                {
                    gametypeone = 0;
                    gametypetwo = Convert.ToInt32(Request.Params["gametypetwoName"]);
                }
                else
                {
                     gametypeone = 0;
                     gametypetwo = 0;
                }
                if (Request.Params["yearvalue"] != "")
                {
                    yearvalue = Request.Params["yearvalue"];
                    return all_have_select_option(types, names, mapper, startNum, pagesize, gametypeone, gametypetwo, yearvalue);
                }
                else
                {
                    yearvalue = "0";
                    return all_have_select_option(types, names, mapper, startNum, pagesize, gametypeone, gametypetwo, yearvalue);
                }
            }
            else
            {
                gametypeone = 0;
                gametypetwo = 0;
                yearvalue = "0";
                return all_have_select_option(types, names, mapper, startNum, pagesize, gametypeone, gametypetwo, yearvalue);

            }
             
        }

        private ActionResult all_have_select_option(Type[] types, string[] names, Mapper mapper, int startNum, int pageSize, int gametypeone, int gametypetwo, string yearvalue)
        {
            System.Data.IDbDataParameter[] a = null;
            var dt = mapper.RunProcedure("SP_GETSTUDENT_DETAILED", out a, 1, startNum, pageSize,gametypeone,gametypetwo,yearvalue);
            DataSet ds = new DataSet();
            DataTable dt_new = dt.Clone();
            if (Request.Params["filter"] != null && Request.Params["filter"] != "")
            {
                string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                DataRow[] drs = dt.Select(filter);
                foreach (DataRow dr in drs)
                {
                    dt_new.ImportRow(dr);
                }
            }
            else
            {
                dt_new = dt;
            }
            ds.Tables.Add(dt_new);
            return Json(new
            {
                success = true,
                data = ds.Tables[0],
                total = Convert.ToInt32(a[6].Value)
            });
        }
        #endregion

        #region "基础课赛项获奖学生数量情况"

        /// <summary>
        /// 查询各赛项的获奖情况
        /// </summary>
        /// <returns></returns>
        public ActionResult QueryFundamentalNum()
        {
            QueryCondition qc = QueryConditionBuilder.Build<GameTypeDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(GameTypeDTO)));
            qc.QueryOption.QueryMode = QueryMode.Hierarchical;
            qc.QueryOption.AddSortProperty("OrderIndex", true);
            IList<GameType> gametypes = _gameBO.FindAll<GameType>(qc);
            List<object> gameObjList = new List<object>();
            var objs = new
            {
                success = true,
                data = gameObjList
            };


            #region 加入查询年份
            string val = "0";
            if (Request.Params["yearvalue"] != null && Request.Params["yearvalue"] != "")
            {
                val = Request.Params["yearvalue"].ToString();

            }
            #endregion

            if (Request.Params["isroot"] != null)
            {
                grandsonNode(gametypes, gameObjList, "402881e54dd5d72f014dd5fb97340005", val);
            }
            else
            {
                
                grandsonNode(gametypes, gameObjList, "402881e54dd5d72f014dd5fb97340005", val);
            }
            return Json(objs);
        }

        private void grandsonNode(IList<GameType> gametypes, List<object> gameObjList, string prendOneId, string val)
        {
            foreach (GameType gty in gametypes)
            {
                if (gty.ParentId != null && gty.ParentId != "" && gty.ParentId.Equals(prendOneId))
                {

                    QueryCondition qcgameone = new QueryCondition();
                    qcgameone.Criterions.Add(Expression.Like("GameType.Id", gty.Id));
                    if (val != "0") qcgameone.Criterions.Add(Expression.Like("StudyYear.Id", val));
                    IList<Event> events1 = _eventBO.FindAll(qcgameone);
                    if (gty.IsRoot != "1")
                    {

                        gameObjList.Add(HandleGame(events1, gty));


                    }
                    else
                    {

                        var gameObj = new
                        {
                            text = "基础课赛项",
                            id = gty.Id,
                            cls = "menu-group",
                            count = events1.Count,
                            children = new List<object>()
                        };
                        foreach (GameType growGame in gametypes)
                        {
                            if (growGame.ParentId != null && growGame.ParentId != "" && growGame.ParentId == gty.Id)
                            {
                                List<Event> events = new List<Event>();
                                foreach (GameType gc in gametypes)
                                {
                                    if (gc.ParentId != null && gc.ParentId != "" && gc.ParentId == growGame.Id)
                                    {
                                        QueryCondition qcso = new QueryCondition();
                                        qcso.Criterions.Add(Expression.Like("GameType.Id", gc.Id));
                                        if (val != "0") qcso.Criterions.Add(Expression.Like("StudyYear.Id", val));
                                        IList<Event> evento = _eventBO.FindAll(qcso);
                                        foreach (Event item in evento)
                                        {
                                            events.Add(item);
                                        }
                                    }
                                }
                                ((dynamic)gameObj).children.Add(HandleGame(events, growGame));
                            }
                        }
                        gameObjList.Add(gameObj);
                    }

                    if (((dynamic)gameObjList[gameObjList.Count - 1]).cls.Equals("file"))
                    {
                        dynamic lastGame = gameObjList[gameObjList.Count - 1];
                        gameObjList[gameObjList.Count - 1] = new { text = lastGame.text, id = lastGame.id, cls = lastGame.cls, count = lastGame.count, icon = "Images/icons/fam/icon" + (gameObjList.Count - 1).ToString() + ".png" };
                    }
                }

            }
        }

        /// <summary>
        /// 赛项处理,及相应的参数初始化和设置
        /// </summary>
        /// <param name="events"></param>
        /// <param name="game"></param>
        /// <returns></returns>
        public object HandleGame(IList<Event> events, GameType game)
        {
            var gameObj1 = new
            {
                text = game.Name,
                id = game.Id,
                cls = "file",
                count = events.Count
            };
            return gameObj1;
        }
        #endregion

        public ActionResult QueryStudent(string actionname)
        {
            
            string depaid = (string)Request.Params["SectDepar"];
            QueryCondition qc = new QueryCondition();
            qc.QueryOption.PagingInfo.PageSize = 1000;
            qc.QueryOption.AddSortProperty("OrderIndex", true);

            qc.QueryOption.QueryMode = QueryMode.Hierarchical;

            SectDepartment sd = null;
            if (depaid == null || depaid.Equals(""))
            {
                //部门
                sd = _departmentBO.GetSectDepar();
            }
            else
            {
                sd = _departmentBO.Get(depaid);
            }
            IList<SectDepartment> childDep = _departmentBO.FindByCondition("[SectDepartment].Guid=? OR SectDepartment.ParentId=?", sd.Id, sd.Id, qc);
            List<Ext_Tree> trees = new List<Ext_Tree>();
            trees.Add(new Ext_Tree { id = sd.Id, text = sd.Name, children = new List<Ext_Tree>() });
            DealDepartmentTreecb(trees[0], childDep, actionname);
            return Json(trees);
        }
        /// <summary>
        /// 处理部门树
        /// </summary>
        /// <param name="parant"></param>
        /// <param name="children"></param>
        protected void DealDepartmentTree(Ext_Tree parant, IList<SectDepartment> children)
        {
            foreach (var child in children)
            {
                if (child.ParentId != null && child.ParentId.Equals(parant.id))
                {

                    Ext_Tree tree = new Ext_Tree();
                    tree.id = child.Id;
                    tree.text = child.Name;
                    tree.children = new List<Ext_Tree>();
                    parant.children.Add(tree);
                    DealDepartmentTree(tree, children);

                }
            }
            if (parant.children.Count <= 0)
            {
                parant.cls = "leaf";
            }
        }

        #region "获取学生所在班级"
        /// <summary>
        /// 获取学生所在班级
        /// </summary>
        /// <returns></returns>
        public ActionResult GetPageInfo()
        {
            if (Request.Params["cbselectid"] != null)
            {
                TaggleString args = new TaggleString(Request.Params["cbselectid"]);
                byte[] result = System.Text.Encoding.Default.GetBytes(args.stringvalue);
                args.stringvalue = System.Text.Encoding.UTF8.GetString(result);

                string[] names = { "Info" };
                Type[] types = { typeof(string) };
                Mapper mapper = new Mapper(SpringContext.GetObject<ICurrentSessionFactory>());
                System.Data.IDbDataParameter[] a = null;


                int pageIndex = Convert.ToInt32(HttpContext.Request.Params["start"]) / Convert.ToInt32(HttpContext.Request.Params["limit"]) + 1;
                int pageSize = Convert.ToInt32(HttpContext.Request.Params["limit"]);
                var dt = mapper.RunProcedure("SP_GETSTUDENTCLASS", out a, 1, pageIndex, pageSize, args.keyvalue.Last());
                DataSet ds = new DataSet();
                DataTable dt_new = dt.Clone();
                if (Request.Params["filter"] != null && Request.Params["filter"] != "")
                {
                    string filter = QueryConditionBuilder.Build(QueryConditionBuilder.ReSetFilter(Request.Params["filter"], types, names));
                    DataRow[] drs = dt.Select(filter);
                    foreach (DataRow dr in drs)
                    {
                        dt_new.ImportRow(dr);
                    }
                }
                else
                {
                    dt_new = dt;
                }
                ds.Tables.Add(dt_new);
                return Json(new
                {
                    success = true,
                    data = ds.Tables[0],
                    total = Convert.ToInt32(a[3].Value)
                });
            }
            else
                return null;
        }
        #endregion

        #region  "导出各类信息表"

        public ActionResult ExportExcel()
        {
            filter = Request.Params["args"];

            if (filter == "StudentSummarizeInfo")
            {
                return QueryStudentSummarizeInfo();
            }
            else if (filter == "StudentIndividualInfo")
            {
                return QueryStudentIndividualInfo();
            }
            else if (filter == "StudentTeamInfo")
            {
                return QueryStudentTeamInfo();
            }
            else
            {

                return null;
            }
        }

        #endregion

        #region  "查询结果汇总查询信息表"

        public ActionResult QueryStudentSummarizeInfo()
        {
            QueryCondition qc = null;
            if (args == null || "".Equals(args))
            {
                qc = QueryConditionBuilder.Build<EventDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(EventDTO)));
            }
            else
            {
                qc = JsonHelper.JsonToEntity<QueryCondition>(args);
            }
            qc.QueryOption.PagingInfo.PageSize = 10000;
            qc.QueryOption.AddSortProperty("Id", true);
            IList<Event> list = _eventBO.FindAll(qc);
            IList<MELVABEX.Models.Entity.View.StudentSummarizeInfo> SummarizeList = new List<MELVABEX.Models.Entity.View.StudentSummarizeInfo>();
            foreach (var item in list)
            {
                MELVABEX.Models.Entity.View.StudentSummarizeInfo stusum = new MELVABEX.Models.Entity.View.StudentSummarizeInfo();
                stusum.StudentID = item.Student.Id;
                stusum.StudentCode = item.Student.Code;
                stusum.StudentName = item.Student.Name;
                stusum.StudentSect = item.Student.Sect;
                stusum.StudentDepartment = item.Student.Department;
                stusum.GameTypeID = item.GameType.Id;
                stusum.GameTypeName = item.GameType.Name;
                stusum.GameTypeName_One = item.GameType.Parent.Name;
                stusum.StudyYear = item.StudyYear.Name;
                stusum.RankName = item.Rank.Name;
                stusum.CtsZName = item.CtsZnum;
                stusum.Name = item.Name;
                stusum.Code = item.Code;
                stusum.CommentName = item.Comment.Name;
                stusum.PrizeLevelName = item.PrizeLevel.Name;
                stusum.PrizeLevelNum = item.PrizeLevel.Num;
                stusum.SortNum = item.Sort;
                stusum.TsSort = item.TsSort;
                stusum.TsName = item.TsName;
                stusum.Gender = item.Student.Sex.ToString();
                SummarizeList.Add(stusum);
            }
            var json = Brivenex.QDF.Core.Serialization.Json.JsonSerializer.Serialize(SummarizeList);
            return Json(json);
        }

        #endregion

        #region  "查询个人获奖统计查询信息表"

        public ActionResult QueryStudentIndividualInfo()
        {
            QueryCondition qc = null;
            if (args == null || "".Equals(args))
            {
                qc = QueryConditionBuilder.Build<EventDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(EventDTO)));
            }
            else
            {
                qc = JsonHelper.JsonToEntity<QueryCondition>(args);
            }
            qc.QueryOption.PagingInfo.PageSize = 10000;
            qc.QueryOption.AddSortProperty("Usernum", true);
            IList<IndividualPrizeEvent> list = _individualPrizeEventBO.FindAll(qc);
            IList<MELVABEX.Models.Entity.View.StudentIndividualInfo> IndividualList = new List<MELVABEX.Models.Entity.View.StudentIndividualInfo>();
            foreach (var item in list)
            {
                MELVABEX.Models.Entity.View.StudentIndividualInfo stuidl = new MELVABEX.Models.Entity.View.StudentIndividualInfo();
                stuidl.StudentID = item.Student.Id;
                stuidl.StudentCode = item.Student.Code;
                stuidl.StudentName = item.Student.Name;
                stuidl.StudentSect = item.Student.Sect;
                stuidl.StudentDepartment = item.Student.Department;
                stuidl.GameTypeID = item.GameType.Id;
                if (item.GameType.Name.Equals("全国大学生数学建模竞赛"))
                {
                    stuidl.GameTypeName = "数学建模;全国大学生数学建模竞赛";
                }
                else
                {
                    stuidl.GameTypeName = item.GameType.Name;
                }
                
                stuidl.GameTypeName_One = item.GameType.Parent.Name;
                stuidl.GameTypeName_Two = item.GameType.Parent.ParentName;
                stuidl.StudyYear = item.StudyYear.Name;
                stuidl.RankName = item.Rank.Name;
                stuidl.CtsZName = item.CtsZnum;
                stuidl.Name = item.Name;
                stuidl.Code = item.Code;
                stuidl.RegistRemark = item.RegistRemark;
                stuidl.PrizeLevelName = item.PrizeLevel.Name;
                stuidl.PrizeLevelNum = item.PrizeLevel.Num;
                stuidl.EvDepar = item.Student.State;
                stuidl.GameName = item.ManageState.Name;
                IndividualList.Add(stuidl);
            }
            var json = Brivenex.QDF.Core.Serialization.Json.JsonSerializer.Serialize(IndividualList);
            return Json(json);

        }

        #endregion

        #region  "查询团体获奖统计查询信息表"

        public ActionResult QueryStudentTeamInfo()
        {
            QueryCondition qc = null;
            if (args == null || "".Equals(args))
            {
                qc = QueryConditionBuilder.Build<EventDTO>(QueryConditionBuilder.ReSetFilter(Request.Params["filters"], typeof(EventDTO)));
            }
            else
            {
                qc = JsonHelper.JsonToEntity<QueryCondition>(args);
            }
            qc.QueryOption.PagingInfo.PageSize = 10000;
            qc.QueryOption.AddSortProperty("Usernum", true);
            IList<TeamPrizeEvent> list = _teamPrizeEventBO.FindAll(qc);
            IList<MELVABEX.Models.Entity.View.StudentTeamInfo> TeamList = new List<MELVABEX.Models.Entity.View.StudentTeamInfo>();
            foreach (var item in list)
            {
                MELVABEX.Models.Entity.View.StudentTeamInfo stutidl = new MELVABEX.Models.Entity.View.StudentTeamInfo();
                stutidl.StudentID = item.Student.Id;
                stutidl.StudentCode = item.Student.Code;
                stutidl.State = item.TeamPrize.State;
                stutidl.StudentName = item.Student.Name; 
                stutidl.StudentSect = item.Student.Sect;
                stutidl.StudentDepartment = item.Student.Department;
                stutidl.GameTypeID = item.GameType.Id;
                if (item.GameType.Name.Equals("全国大学生数学建模竞赛"))
                {
                    stutidl.GameTypeName = "数学建模;全国大学生数学建模竞赛";
                }
                else
                {
                    stutidl.GameTypeName = item.GameType.Name;
                }
                stutidl.GameTypeName_Two = item.GameType.Parent.Name;
                stutidl.GameTypeName_One = item.GameType.Parent.ParentName;
                stutidl.StudyYear = item.StudyYear.Name;
                stutidl.RankName = item.Rank.Name;
                stutidl.CtsZName = item.CtsZnum;
                stutidl.Name = item.Name;
                stutidl.Code = item.Code;
                stutidl.RegistRemark = item.RegistRemark;
                stutidl.PrizeLevelName = item.PrizeLevel.Name;
                stutidl.PrizeLevelNum = item.PrizeLevel.Num;
                stutidl.EvDepar = item.Student.Department;
                stutidl.GameName = item.ManageState.Name;
                stutidl.TsName = item.ManageState.Name;
                TeamList.Add(stutidl);
            }
            var json = Brivenex.QDF.Core.Serialization.Json.JsonSerializer.Serialize(TeamList);
            return Json(json);
        }

        #endregion


        #region "根据学号获取当前学生获奖信息"

        //查询大学生创新人物获过什么奖

        public ActionResult GetStudentInfoByStuCode(string studentId)
        {

            //获得相应的查询接口
            IList <Event> EventList = _eventBO.FindAll<Event> (I_Stu =>  I_Stu.Student.Id == studentId);
            int Count = 0;

            #region 动态生成列名称
            //动态生成网格的正反屏内容
            
            //定义一个泛型的列引用
            List<object> colModel = new List<object>();
            foreach (var item in EventList)
            {
                {
                    if(item.GameType.Id.Equals("1569")) //集智大赛
                  {
                      if (item.Comment.Name == null)  //获奖类型
                      {
                          CreateObj(colModel, "creativeAwards", "获奖类型","string"); //键值*，键名     
                          
                      }
                      if (item.RankName == null )
                      {
                          CreateObj(colModel, "grade", "奖项等级", "string");
                      }

                      if (item.GameType.Name == null)  
                      {
                          CreateObj(colModel, "gameName", "赛事名称", "string");
                      }

                      

                      
                      if (item.PrizeLevelName == null)
                      {
                          CreateObj(colModel, "prize", "奖项", "string");
                      }
                      if (item.StudyYearName == null)
                      {
                          CreateObj(colModel, "reconDate", "认定时间", "string"); //年份
                      }
                        if (item.DepartmentName == null)
                         {
                            CreateObj(colModel, "dep", "直属部门", "string"); //直属部门
                      }
                        if (item.State == null)
                        {
                            CreateObj(colModel, "state", "当前状态", "string");
                        }
                  }
                  else  if(item.GameType.Id.Equals("1473"))// 学者活动
                    { //博雅
                      if (item.Comment.Name == null)  //获奖类型
                      {
                          CreateObj(colModel, "creativeAwards", "获奖类型", "string"); //键值*，键名     
                          
                      }
                      if (item.RankName == null )
                      {
                          CreateObj(colModel, "grade", "奖项等级", "string");
                      }

                      if (item.GameType.Name == null)  //赛项名称
                      {
                          CreateObj(colModel, "gameName", "赛事名称", "string");
                      }

                     

                      
                      if (item.PrizeLevelName == null)
                      {
                          CreateObj(colModel, "prize", "奖项类型", "string"); 
                      }
                      if (item.StudyYearName == null)
                      {
                          CreateObj(colModel, "reconDate", "认定时间", "string"); //年份
                      }
                        if (item.DepartmentName == null)
                         {
                            CreateObj(colModel, "dep", "直属部门", "string"); //直属部门
                      }
                        if (item.State == null)
                        {
                            CreateObj(colModel, "state", "当前状态", "string");
                        }
                  }
                  else
                    {
                        if (item.Comment.Name == null)
                        {
                            CreateObj(colModel, "Creative", "获奖类型", "string"); //键值*，键名
                            
                        }
                        if (item.RankName == null )
                        {
                            CreateObj(colModel, "grade", "奖项等级", "string");
                        }

                        if (item.GameType.Name == null)
                        {
                            CreateObj(colModel, "gameName", "赛事名称", "string");
                        }

                      

                       
                        if (item.PrizeLevelName == null)
                        {
                            CreateObj(colModel, "prize", "奖项类型", "string"); 
                        }
                        if (item.StudyYearName == null)
                        {
                            CreateObj(colModel, "reconDate", "认定时间", "string"); //年份
                        }
                        if (item.DepartmentName == null)
                        {
                           CreateObj(colModel, "dep", "直属部门", "string"); //直属部门
                        }
                        if (item.State == null)
                        {
                            CreateObj(colModel, "state", "当前状态", "string");
                        }
                    }
                }
               
                Count++;
            }
            List<string[]> cellDataDict = new List<string[]>();            
            //遍历获取学生信息，这个学生信息存储在数据库中
            Count = 0;
            foreach (var item in EventList)
            {

                string[] cellData = new string[EventList.Count];
                    if(item.GameType.Id.Equals("1569")) 
                    {
                        if (item.Comment.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.RankName == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.GameType.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.PrizeLevelName == null)
                        {
                            cellData[Count] = null;
                        }
                        {

                            cellData[Count] =item.StudyYearName;
                        }
                    }

                    else if(item.GameType.Id.Equals("1473"))
                    {
                        if (item.Comment.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.RankName == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.GameType.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.PrizeLevelName == null)
                        {
                            cellData[Count] = null;
                        }
                        {

                            cellData[Count] = item.StudyYearName;
                        }
                    }
                    else
                    {
                        if (item.Comment.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.RankName == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.GameType.Name == null)
                        {
                            cellData[Count] = null;
                        }
                        if (item.PrizeLevelName == null)
                        {
                            cellData[Count] = null;
                        }
                        {

                            cellData[Count] = item.StudyYearName;
                        }
                    }
                cellDataDict.Add(cellData);
                Count++;

            }



            #endregion
            return Json(new { success = true, columns = colModel, data = cellDataDict.ToArray() });
        }


      /// <summary>
      /// 创建一个Ui界面的一个列对象，供调用者指定菜单使用！
      /// </summary>
      /// <param name="userModels"></param>
      /// <param name="key"></param>
      /// <param name="name"></param>
      /// <param name="type"></param>
      /// <returns></returns>
        public List<object> CreateObj(List<object> userModels, string key, string name,string type)
        {
            var obj = new { key = key, name = name, type = type };
            userModels.Add(obj);

            return userModels;
            }
        #endregion


        #region 导入大学生创新人物申请审核表

        public ActionResult ExcelInportByDaXueShenDaXingRenWuShenQing(string args)
        {

            Hashtable num =  _annualpersonBO.ExcelInportByDaXueShenDaXingRenWuShenQing(args);

            return Json(new { reimport = num["reimport"], imported = num["imported"] }); 
        }

        #endregion


        #region 导入大学生创新人物评选申报

        public ActionResult ExcelInportByDaXueShenDaXingRenWuPingXuanShenBao(string args)
        {

            Hashtable num = _annualpersonBO.ExcelInportByDaXueShenDaXingRenWuPingXuanShenBao(args);

            return Json(new { reimport = num["reimport"], imported = num["imported"], nations = num["nations"], notStudent = num["notStudent"], });
        }

        #endregion

        #region 图片采集工作

        public ActionResult ExcelInportPictures(string args)
        {
            string fileName = args; //这是图片的压缩包路径
            try
            {
                byte[] replayFile = System.IO.File.ReadAllBytes(Server.MapPath(fileName));
                System.IO.MemoryStream stream = new System.IO.MemoryStream(replayFile);
                Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(stream);
                String reg_True = @"[\u0391-\uffe5]+";       //过滤中文汉字
                foreach (string entryName in zip.EntryFileNames)
                {
                    //该学生取值
                    List<object> context = new List<object>();
                    foreach (ZipEntry zipEntry in zip.Where(e => e.FileName == entryName))
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(zip.UseUnicodeAsNecessary ? Dispose(zipEntry.FileName) : zipEntry.FileName, reg_True) == false)
                        {
                            string filePath = Server.MapPath(System.IO.Path.Combine("/PHOTOFILE/1/"));
                            if (!System.IO.Directory.Exists(filePath))
                            {
                                System.IO.Directory.CreateDirectory(filePath);
                            }
                            if (!IsInsideFolder(filePath, zipEntry.FileName) || !IsInsideFolder(filePath, Dispose(zipEntry.FileName)))
                            {
                                continue;
                            }
                            zipEntry.Extract(filePath);
                            filePath = filePath + Dispose(zipEntry.FileName);
                            System.IO.FileInfo file = new System.IO.FileInfo(filePath);
                            if (!System.IO.File.Exists(filePath))
                            {
                                zipEntry.Extract(filePath);
                                context.Add(new { shid = System.Text.RegularExpressions.Regex.Match(file.Name, @"\d+").Value, img = System.IO.File.ReadAllBytes(file.FullName) });

                            }
                            else
                            {
                                context.Add(new { shid = System.Text.RegularExpressions.Regex.Match(file.Name, @"\d+").Value, img = System.IO.File.ReadAllBytes(file.FullName) });

                            }
                        }
                    }
                }
            }
            catch
            {
                return new ContentResult { Content = "{success:false,message:'无法向数据库转储相应的照片'}" };
            }
            return Json(new { success = true, message = "{success:true}" });
        }

        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            string root = System.IO.Path.GetFullPath(baseFolder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relativePath));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

         static  public string GetStringCellValue(NPOI.SS.UserModel.ICell cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }else 
            if (cell.CellType == NPOI.SS.UserModel.CellType.Numeric)
            {
                return cell.NumericCellValue.ToString();
            }
            else if (cell.CellType == NPOI.SS.UserModel.CellType.Formula)
            {
                return cell.CellFormula.ToString();
            }
            else if (cell.CellType == NPOI.SS.UserModel.CellType.Boolean)
            {
                return cell.BooleanCellValue.ToString();
            }
            else
            {
                return cell.StringCellValue;
            }

         }


        public ActionResult GetCurrentProccess()
        {
            #region 开线程思路，用线程获取当前信息的读取进度
            ExcelProcessThread process;
            int percent;
            string processStatus;
            int readRecord;
            process = (ExcelProcessThread)this.objectStore[Consts.EXCELPROCESSTHREAD];
            if (process == null)
            {
                percent = 0;
                readRecord = 0;
            }
            else
            {
                percent = (int)((double)process.getReadRecord() / process.getTotalRecord() * 100);
                readRecord = process.getReadRecord();
            }

            
            if (percent < 0)
            {
                if (process.getErrMsg() != null)
                {
                    throw new CustomException(CustomException.EXCEPTION1 + ":" + process.getErrMsg().ToString());
                }
                else
                {
                    throw new CustomException(CustomException.EXCEPTION1 + ":[" + process.getReadRecord() + "]:" + process.getAllMessage());
                }
            }
            else if (percent >= 100) //读写完成
            {
                processStatus = Consts.EXCEL_PARSER_FINISHED;
            }
            else
            {
                processStatus = Consts.EXCEL_PARSER_UNFINISHED;
            }
            return Json(new { processStatus = processStatus, totalRecord = percent, readRecord = readRecord });

            #endregion


        }

        #endregion
    }
}
