/*
 * Backs the system-administration settings pages: the software update check, area and department
 * trees with staff counts, position and area maintenance, SMS settings, database backup, user,
 * password and group management, a database connection test and server statistics read through
 * WMI. Most actions read or write entities through their own `find`, `list`, `get`, `Save`,
 * `Update` and `Del` methods and return JSON or a view. The two tree builders share one pattern: a
 * recursive walk that queries the children of each area and passes a `ref` counter down so every
 * node in one response gets a distinct Id. The backup actions go through the static state of
 * `MELVABEXDataBaseBackup`. `GoConnect` only writes the connection settings after `ConnectMessage`
 * reports an exact success string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using System.Text;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Dynamic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Net;
using System.Management;
using Expression = NHibernate.Criterion.Expression;
using JoinType = NHibernate.SqlCommand.JoinType;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        public ActionResult Software()
        {
            // The second argument is passed as an empty string. The result supplies both the
            // update flag and, when a package exists, its description and version.
            CheckUpdateableResult UpdateState = MELVABEXUpdateManager.CheckUpdateable(MELVABEXAppContext.VersionName, "");
            PelvoraUpdateState Res = new PelvoraUpdateState();

            Res.IsUpdateEbale = UpdateState.IsUpdateEbale;
            // Guards against a missing package so `UpdateArea` becomes an empty string rather than
            // throwing.
            Res.UpdateArea = UpdateState.UpdatePackageInfo == null ? "" : UpdateState.UpdatePackageInfo.Description;
            Res.VersionType = ((int)MELVABEXAppContext.VersionType).ToString();
            Res.VersionName = MELVABEXAppContext.VersionName;
            // The default message says the current version is already the latest. It is replaced
            // below only when an update is available.
            Res.Message = MELVABEXAppContext.VersionName + "已经是最新版本！";
            if (Res.IsUpdateEbale == true)
            {
                // Reads `UpdatePackageInfo.Version` without a null check, so this line relies on
                // `CheckUpdateable` supplying package info whenever `IsUpdateEbale` is true.
                Res.Message = UpdateState.UpdatePackageInfo.Version + "发现新版本，请及时更新至最新版本！";
            }
            return View(Res);
        }

        public ActionResult Area()
        {
            return View();
        }

        public ActionResult GetAreaStat()
        {
            // Gathers every `Id` from the first table of the department data set and loads those
            // areas as the roots of the tree. The tree is sent as JSON.
            System.Data.DataSet ds = ModuleSqlHelper.LoadDepartmentData();
            Area departmentinfo = new Area();
         
            List<string> ids = new List<string>();
            // With no rows, `ids` stays empty and `find` receives an empty array.
            if (ds.Tables[0].Rows.Count > 0)
            {
                foreach (var item in ds.Tables[0].Rows)
                {
                    // The `as` cast yields null for a non-DataRow element, and the indexer on the
                    // next line would then throw.
                    System.Data.DataRow row = item as System.Data.DataRow;
                    ids.Add(row["Id"].ToString());
                }
            }
            IList<Area> list = departmentinfo.find(ids.ToArray()) as IList<Area>;

            Areastat[] roots = GetAreaTree(list);

            return this.JsonResponse(roots);
        }



        private Areastat[] GetAreaTree(IList<Area> list)
        {
            // A counter shared by reference across the whole recursion, so all nodes in one
            // response get distinct Ids starting at 1. Ids are handed out after a node's children
            // are built: a root R with leaf children A and B gives A=1, B=2, R's inner node=3, and
            // the wrapper=4.
            long num = 1;
            List<Areastat> areastats = new List<Areastat>();
            foreach (Area rootarea in list)
            {
                List<Areastat> nodes = new List<Areastat>();

                // `GetAreaTreeInfo` adds exactly one entry to `nodes`: either a leaf or R itself
                // with its subtree. The wrapper's `numder` is that entry count, not a staff count.
                GetAreaTreeInfo(rootarea, nodes, ref num);
                areastats.Add(new Areastat { Id = num++, numder = nodes.Count, Name = rootarea.Data, children = nodes.ToArray() });
            }
            return areastats.ToArray();
        }

        private void GetAreaTreeInfo(Area rootarea, List<Areastat> parentnode, ref long num)
        {
            // Queries the direct children of `rootarea` by `ParentId` and appends a single node
            // for `rootarea` to `parentnode`. The node holds its own subtree, built by recursing
            // into each child.
            Area area = new Area();
            Schema queryarea = area.createCriteria();
            queryarea.Add(Expression.Eq("ParentId", rootarea.Id));

            IList<Area> areas = area.list(queryarea) as IList<Area>;

            if (areas.Count == 0)
            {
                // A childless top-level area, with `ParentId` 0, becomes an unnamed placeholder
                // node without a staff count.
                if (rootarea.ParentId == 0)
                {
                    parentnode.Add(new Areastat { Id = num++, Name = "" });
                }
                else
                {

                    // A childless area that is not top level reports the users whose `AreaId`
                    // equals its own Id.
                    int count = areaStaffCount(rootarea.Id);

                    parentnode.Add(new Areastat { Id = num++, numder = count, Name = rootarea.Data });
                }
            }
            else
            {
                // The count sums users directly assigned to each immediate child, for example 3 in
                // child A plus 2 in child B gives 5. Users assigned to the area itself or to
                // deeper descendants are not included.
                int count = partStaffCount(areas);

                List<Areastat> childrennode = new List<Areastat>();
                foreach (Area obj in areas)
                {

                    // `num` advances inside the recursion, so each child subtree takes its Ids
                    // before the parent's own Id is taken on the line after the loop.
                    GetAreaTreeInfo(obj, childrennode, ref num);
                }
                parentnode.Add(new Areastat { Id = num++, numder = count, Name = rootarea.Data, children = childrennode.ToArray() });
            }
        }

       


        public ActionResult GetDepartmentTree()
        {
            // Same data path as `GetAreaStat`: department ids from the first table are loaded as
            // roots. The tree is built by `GetPartmentTree`, whose wrapper nodes carry no count.
            System.Data.DataSet ds = ModuleSqlHelper.LoadDepartmentData();
            Area departmentinfo = new Area();
           
            List<string> ids = new List<string>();
            if (ds.Tables[0].Rows.Count > 0)
            {
                foreach (var item in ds.Tables[0].Rows)
                {
                    System.Data.DataRow row = item as System.Data.DataRow;
                    ids.Add(row["Id"].ToString());
                }
            }
            IList<Area> list = departmentinfo.find(ids.ToArray()) as IList<Area>;

            Areastat[] roots = GetPartmentTree(list);

            return this.JsonResponse(roots);
        }

        /// <summary>
        /// Like `GetAreaTree`, it numbers nodes post-order with a shared counter. The wrapper node
        /// for each root has only `Id`, `Name` and `children`.
        /// </summary>
        private Areastat[] GetPartmentTree(IList<Area> list)
        {

            long num = 1;
            List<Areastat> roots = new List<Areastat>();
            foreach (Area c in list)
            {
                List<Areastat> nodes = new List<Areastat>();

                GetDepartmentTreeInfo(c, nodes, ref num);
                roots.Add(new Areastat { Id = num++, Name = c.Data, children = nodes.ToArray() });
            }
            return roots.ToArray();
        }

        private void GetDepartmentTreeInfo(Area part, List<Areastat> parentnode, ref long num)
        {
            // Mirrors `GetAreaTreeInfo`, but counts leaf staff with `partStaffCount(long)`. That
            // count is computed before the `ParentId` check, so it is also queried for top-level
            // leaves that then discard it.
            Area partchildrenlist = new Area();
            Schema querypartchildren = partchildrenlist.createCriteria();
            querypartchildren.Add(Expression.Eq("ParentId", part.Id));

            IList<Area> partchildrens = partchildrenlist.list(querypartchildren) as IList<Area>;
            if (partchildrens.Count == 0)
            {
                // `partStaffCount(long)` and `areaStaffCount(long)` run the same `AreaId` query,
                // so leaf counts in both trees come out equal.
                int count = partStaffCount(part.Id);
                if (part.ParentId == 0)
                {
                    parentnode.Add(new Areastat { Id = num++, Name = "" });
                }
                else
                {
                    parentnode.Add(new Areastat { Id = num++, numder = count, Name = part.Data });
                }
            }
            else
            {
                // Counts only users of the immediate children. The recursive calls below compute
                // each child's own figure separately.
                int count = partStaffCount(partchildrens);
                List<Areastat> childrennode = new List<Areastat>();
                foreach (Area obj in partchildrens)
                {

                    GetDepartmentTreeInfo(obj, childrennode, ref num);
                }
                parentnode.Add(new Areastat { Id = num++, numder = count, Name = part.Data, children = childrennode.ToArray() });
            }
        }

        //层级统计
        //根据层级得到层级下所有人员个数
        public int partStaffCount(IList<Area> arealist)
        {
            // Issues one user query per area and adds up the result counts. An empty list returns
            // 0 without querying. A user is counted once per area whose Id matches their `AreaId`.
            int pcount = 0;
            foreach (Area area in arealist)
            {
                Schema queryuser = new User().createCriteria();
                queryuser.Add(Expression.Eq("AreaId", area.Id));
                IList<User> userlist = new User().list(queryuser) as IList<User>;
                pcount = pcount + userlist.Count;
            }

            return pcount;
        }
        public int partStaffCount(long id)
        {
            // Counts users whose `AreaId` equals `id`. The count is taken as the size of the
            // loaded user list.
            int pcount = 0;

            Schema queryuser = new User().createCriteria();
            queryuser.Add(Expression.Eq("AreaId", id));
            IList<User> userlist = new User().list(queryuser) as IList<User>;
            pcount = pcount + userlist.Count;

            return pcount;
        }
        //区域分布
        public int areaStaffCount(long partId)
        {
            // Counts users directly assigned to `partId` through `AreaId`, loading the matching
            // users to get the count.
            int pcount = 0;
            Schema queryuser = new User().createCriteria();
            queryuser.Add(Expression.Eq("AreaId", partId));
            IList<User> userlist = new User().list(queryuser) as IList<User>;
            pcount = pcount + userlist.Count;
            return pcount;
        }
        public int areaStaffCount(IList<Position> positions)
        {
            // Sums users per position by `PositionId`, with one query per position. An empty list
            // gives 0.
            int pcount = 0;
            foreach (Position position in positions)
            {
                Schema queryuser = new User().createCriteria();
                queryuser.Add(Expression.Eq("PositionId", position.Id));
                IList<User> userlist = new User().list(queryuser) as IList<User>;
                pcount = pcount + userlist.Count;


            }
            return pcount;
        }

        public ActionResult Organize()
        {
            return View();
        }




        //查询职位
        public ActionResult SearchPosition(Position entity)
        {



            // The Position bound from the request is the object whose `find` produces the JSON
            // result.
            return this.JsonResponse(entity.find());
        }

        //增加职位信息  
        public ActionResult AddPosition()
        {
            return View();
        }

        public ActionResult SavePosition(Position entity)
        {
            // `Id` is read after `Save` and returned so the caller can refer to the stored record.
            entity.Save();
            return this.JsonResponse(new { Id = entity.Id });
        }

        //修改或者详情打开职位
        public ActionResult EditPosition(long entityId)
        {
            // Loads the position by Id for the edit or detail view. The cast assumes `get` returns
            // a Position.
            Position position = new Position();
            position = (Position)position.get(entityId);
            return View(position);
        }

        public ActionResult UpdatePosition(Position entity)
        {
            // Updates the bound Position as posted and echoes its Id.
            entity.Update();
            return this.JsonResponse(new { Id = entity.Id });
        }


        // 创建部门
        public ActionResult AddArea()
        {
            return View();
        }
        /// <summary>
        /// `[NonAction]` keeps this parameterless overload out of MVC action selection. Requests
        /// named SaveArea are then matched only to `SaveArea(Area)`, so MVC does not face two
        /// candidate actions with the same name.
        /// </summary>
        [NonAction]
        public ActionResult SaveArea()
        {
            return this.JsonResponse(100);
        }
        /// <summary>
        /// As with `SaveArea`, this keeps the parameterless `EditArea` out of routing so
        /// `EditArea(long)` serves the requests.
        /// </summary>
        [NonAction]
        public ActionResult EditArea()
        {
            return View();
        }
        public ActionResult PostList()
        {
            return View();
        }


        public ActionResult SavePost(long[] ArrId, long positionId)
        {
            // Loads the position by Id and takes element 0, so a `positionId` with no match fails
            // here before anything is written.
            Position position = new Position();
            Schema queryposition = position.createCriteria();
            queryposition.Add(Expression.Eq("Id", positionId));
            Position newposition = (Position)position.category(queryposition)[0];
            // The position's post list is replaced by `ArrId` and stored first.
            newposition.post = ArrId;
            newposition.Update();
            // Then `PostIds` is blanked for every user holding this position. After a position's
            // post set changes, its users start with no post assignments.
            UpdateQuery update = new UpdateQuery("User");
            update.Set("PostIds", "");
            Schema schema = new User().createCriteria();
            schema.Add(Expression.Eq("PositionId", positionId));
            update.WhereAnd(schema);
            new User().execute(update);
            return this.JsonResponse(new { Id = positionId });
        }






        //查询部门
        public ActionResult SearchArea(Area entity)
        {
            // Returns the result of `find` on the model-bound Area.
            return this.JsonResponse(entity.find());
        }
        public ActionResult SaveArea(Area entity)
        {



            // Looks up the parent area by `entity.ParentId` and takes element 0, so a parent must
            // exist with that Id or the save fails before anything is written.
            Area area = new Area();
            Schema queryarea = area.createCriteria();
            queryarea.Add(Expression.Eq("Id", entity.ParentId));
            Area parent = (Area)area.category(queryarea)[0];
            // `SetTotal` is applied to the parent with the new child, and the parent is updated
            // before the child is saved.
            parent.SetTotal(entity);


            parent.Update();
            entity.Save();
            return this.JsonResponse(new { Id = entity.Id });
        }


        //修改或者查看详情 里面 内容
        public ActionResult EditArea(long entityId)
        {
            // Loads the area by Id for the edit or detail view.
            Area area = new Area();
            area = (Area)area.get(entityId);
            return View(area);
        }
        public ActionResult UpdateArea(Area entity)
        {
            // `FirstLetter` must be non-null, or `ToUpper` throws before the update. The
            // upper-cased value is stored in `Letter`.
            entity.Letter = entity.FirstLetter.ToUpper();
            entity.Update();


            // Top-level areas, with `ParentId` 0, need no position handling. Only areas with a
            // parent go on to touch the parent's positions.
            if (entity.ParentId == 0)
            {

            }
            else
            {
                Position position = new Position();
                Schema queryposition = position.createCriteria();
                queryposition.Add(Expression.Eq("AreaId", entity.ParentId));
                // Loads every position attached to the parent area through `AreaId`.
                IList<Position> positions = position.list(queryposition) as IList<Position>;
                if (positions.Count > 0)
                {
                    IList<Position> entities = new List<Position>() { };
                    foreach (Position p in positions)
                    {

                        // Each position is reloaded from storage and its post array copied through
                        // `ToArray`. All of them are then written back in one `save` call.
                        p.Reload();
                        p.post =p.post.ToArray();

                        entities.Add(p);
                    }
                    position.save(entities.ToArray());
                }
                else {
                    // When the parent has no positions yet, two default positions are created for
                    // it, the general manager and the chairman, each with the fixed post ids
                    // shown.
                    Position p1 = new Position();
                    // `Convert.ToInt32` on the long `ParentId` throws `OverflowException` for
                    // values outside the Int32 range.
                    p1.AreaId = Convert.ToInt32(entity.ParentId);
                    p1.Name = "总经理";
                    p1.Description = "企业总经理";
                    p1.post = new long[] { 1, 2, 3, 4 };
                    p1.Save();


                    Position p2 = new Position();
                    p2.AreaId = Convert.ToInt32(entity.ParentId);
                    p2.Name = "董事长";
                    p2.Description = "企业董事长";
                    p2.post = new long[] { 1, 2, 3, 4 };
                    p2.Save();

                }
            }




            return this.JsonResponse(new { Id = entity.Id });
        }



        public ActionResult DeleteArea(long areaId)
        {
            // Deletes the area, then looks up its direct children by `ParentId` and deletes each.
            // Deeper descendants are not visited here.
            Area area = new Area();
            area = (Area)area.get(areaId);
            area.Del();
            Area areas = new Area();
            Schema queryarea = areas.createCriteria();
            queryarea.Add(Expression.Eq("ParentId", areaId));
            IList<Area> list = areas.list(queryarea) as IList<Area>;
            foreach (var item in list)
            {
                // Reuses the `area` variable to load each child before deleting it.
                area = (Area)area.get(item.Id);
                area.Del();
            }

            return this.JsonResponse(new { Id = areaId });
        }

        public ActionResult DeleteBasic(long areaId, string table)
        {
            // Deletes an Area or Position by Id, chosen by the `table` string. Any other table
            // name does nothing but still returns the Id.
            object obj;
            switch (table)
            {
                case "Area":
                    {
                        var entity = new Area();
                        // The parameter is named `areaId`, but it holds the Id of whichever entity
                        // `table` names.
                        obj = entity.get(areaId);
                        ((Area)obj).Del();
                        break;
                    }
                case "Position":
                    {
                        var entity = new Position();
                        obj = entity.get(areaId);
                        ((Position)obj).Del();
                        break;
                    }
                 
                default: break;
            }




            return this.JsonResponse(new { Id = areaId });
        }



        public ActionResult BasicData()
        {
            return View();
        }





        //添加默认数据
        public ActionResult AddDefault(long areaId, string table, bool set)
        {

            // Only the `DictionaryData` table is handled. It loads the record by Id and hands it
            // to `SetDefault`. Other table names fall through and still return the Id.
            switch (table)
            {
                case "DictionaryData":
                    {

                        var entity = new DictionaryData();
                        entity.SetDefault((DictionaryData)entity.get(areaId));
                        break;
                    }
                default: break;
            }



            return this.JsonResponse(new { Id = areaId });
        }




        public ActionResult Msg()
        {
            return View();
        }




        /// <summary>
        /// 短信设置
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ActionResult AddMsgSetting(MessageInterface entity)
        {

            // Trims `CompanyNumber` only when it has content. A null or empty value is left as is.
            if(!string.IsNullOrEmpty( entity.CompanyNumber))
            {
                entity.CompanyNumber = entity.CompanyNumber.Trim();
            }
            // The account arrives in the form `GetBrandSetting` produces with `TlbEncrypt`. It is
            // decrypted back with `TlbDecrypt` before `setDefault` and `Save`.
            entity.Account = MELVABEXDecrypt.TlbDecrypt(entity.Account);
            entity.setDefault(entity);
            entity.Save();

            return this.JsonResponse(new VResult { Status = VResultStatus.OK, Message = "设置成功" });
        }


        /// <summary>
        /// 短信设置
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ActionResult EditMsgSetting(MessageInterface entity)
        {
            // Applies `setDefault` and saves the bound settings. Unlike `AddMsgSetting`, the
            // `Account` is stored as received.
            entity.setDefault(entity);
            entity.Save();

            return this.JsonResponse(new VResult { Status = VResultStatus.OK, Message = "自定义成功" });
        }

        /// <summary>
        /// 短信填充
        /// </summary>
        /// <returns></returns>
        public ActionResult GetBrandSetting()
        {
            // The SMS tool must report ready. Otherwise its own message is returned as a failure
            // and no settings are read.
            SmsTool message = new SmsTool(QueryFactory);

            MessageInterface brand = new MessageInterface();

            if (!message.IsReady)
            {
                return this.JsonResponse(VResultStatus.FAIL, message.Message);
            }

            Schema q = brand.createCriteria();
            // Loads all SMS setting records and uses only the first. An empty result returns a new
            // blank `MessageInterface`.
            IList<object> msgset = brand.query(q);
            MessageInterface entity;
            if (msgset.Count > 0)
            {
                entity = (MessageInterface)msgset[0];
                // Encrypts the account for the response. `AddMsgSetting` decrypts it again when
                // the form is posted back.
                entity.Account = MELVABEXDecrypt.TlbEncrypt(entity.Account);
            }
            else
            {
                entity = new MessageInterface();
            }

            return this.JsonResponse(entity);
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ActionResult SendMessage(TelNumSet entity)
        {

            // Checks run in order: the SMS tool must be ready, the number must be non-empty, and
            // only then is a send attempted.
            SmsTool message = new SmsTool(QueryFactory);

            if (!message.IsReady)
            {
                return this.JsonResponse(VResultStatus.FAIL, message.Message);
            }

            string tels = "";
            if (string.IsNullOrEmpty(entity.TelNum))
            {
                return this.JsonResponse(VResultStatus.FAIL, "接收号码不能为空！");
            }
            // Hyphens are stripped before sending, so "12-34" becomes "1234".
            tels = entity.TelNum.Replace("-", "");

            // A false return from `Send` is reported to the caller as an invalid number.
            if (!message.Send(tels, entity.Message))
            {
                return this.JsonResponse(VResultStatus.FAIL, "无效号码");
            }

            return this.JsonResponse(new VResult { Status = VResultStatus.OK, Message = "发送成功" });

        }


        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <returns></returns>
        public ActionResult OffDatabase()
        {
            // `MapPath("~")` resolves the application root, which is offered as the backup
            // location shown in the view.
            string savePath = Server.MapPath("~");//  获取当前项目保存地址
            DatabaseBackup logic = new DatabaseBackup();
            logic.BackupPath = savePath;
            if (logic.BackupPath == null)
            {
                logic.IsDefaultPath = true;
                logic.IsAuto = false;
            }
            // `IsAuto` and `IsStart` come from the static `MELVABEXDataBaseBackup` state, so the
            // view shows the scheduler's current flags.
            logic.IsAuto = MELVABEXDataBaseBackup.IsAuto;
            logic.IsStart = MELVABEXDataBaseBackup.IsStart;
            return View(logic);
        }

        public ActionResult EditDatabase()
        {
            DatabaseBackup logic = new DatabaseBackup();
            return View(logic);
        }

        public ActionResult DownLoadDatabase()
        {
            // Starts or reads the automatic backup schedule. The next backup time is shown only
            // when it differs from the returned start time.
            DateTime startTime = MELVABEXDataBaseBackup.startAutoBackup();
            DateTime NextTime = MELVABEXDataBaseBackup.getNextBackupTime();

            DatabaseBackup logic = new DatabaseBackup();
            if (NextTime != startTime)
            {
                logic.successful = "下次备份时间：" + NextTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            DataParams QuerySqlStr = new DataParams();
            // Reads every backup record row and turns the rows into a DataTable for the view.
            string querySql = @"SELECT * FROM sbackuporec;";

            IList<object> SqlRecord = QuerySqlStr.query(querySql);
            // `Cast<DataParams>` throws `InvalidCastException` if any returned row is not a
            // `DataParams`.
            DataTable table = ToDataTable<DataParams>(SqlRecord.Cast<DataParams>().ToList());

            logic.Record = table;
            return View(logic);
        }


        public static DataTable ToDataTable<T>(List<T> items)
        {
            // The table is named after `T`. It gets one column per public instance property and
            // one row per item, with values read by reflection in property order. For a type with
            // `Id` and `Name`, the columns are "Id" and "Name". `Columns.Add(name)` creates string
            // columns, so values are stored as strings. An empty list gives a table with columns
            // and no rows.
            var tb = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                tb.Columns.Add(prop.Name);
            }
            foreach (var item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }
                tb.Rows.Add(values);
            }
            return tb;
        }



        public ActionResult BackupDatabase()
        {
            var logic = new DatabaseBackup();


            // Runs the backup and returns its message to the client.
            string executeResult = MELVABEXDataBaseBackup.ReductionDataBase(true);
            // A record is saved only when the message equals exactly the success text followed by
            // `backdirPath`. Any change to that wording in `MELVABEXDataBaseBackup` stops records
            // from being written.
            if (executeResult == "备份文件已备份至：" + MELVABEXDataBaseBackup.backdirPath)
            {
                logic.Save();
            }




            return this.Json(executeResult);

        }

        public ActionResult StartDatabase()
        {
            var logic = new DatabaseBackup();
            // The four branches cover every combination of `IsAuto` and `IsDefaultPath`, and each
            // saves a new `DatabaseBackup` and returns true.
            if (MELVABEXDataBaseBackup.IsAuto && MELVABEXDataBaseBackup.IsDefaultPath)
            {
                logic.Save();
                return Json(true);
            }
            else if (MELVABEXDataBaseBackup.IsAuto && !MELVABEXDataBaseBackup.IsDefaultPath)
            {
                logic.Save();
                return Json(true);
            }
            else if (!MELVABEXDataBaseBackup.IsAuto && MELVABEXDataBaseBackup.IsDefaultPath)
            {
                logic.Save();
                return Json(true);
            }
            else if (!MELVABEXDataBaseBackup.IsAuto && !MELVABEXDataBaseBackup.IsDefaultPath)
            {
                logic.Save();
                return Json(true);
            }
            return Json(false);
        }


        public ActionResult SaveDataBacic(DatabaseBackup entity)
        {

            // A non-default path is replaced with the `SqlServerDataBak` folder under the current
            // request path. Any existing `backuprecord.txt` there is deleted before the settings
            // are saved.
            if (!entity.IsDefaultPath)
            {
                entity.BackupPath = Server.MapPath(".") + "\\SqlServerDataBak\\";
                if (System.IO.File.Exists(Server.MapPath(".") + "\\SqlServerDataBak\\backuprecord.txt"))
                {
                    System.IO.File.Delete(Server.MapPath(".") + "\\SqlServerDataBak\\backuprecord.txt");
                }
            }
            // Stamps the settings with the current server time before saving.
            entity.createTime = DateTime.Now;
            entity.Save();

            return this.JsonResponse(new VResult { Status = VResultStatus.OK, Message = "设置成功" });


        }

        public ActionResult DataLog()
        {
            return View();
        }

        /// <summary>
        /// 账号授权
        /// </summary>
        /// <returns></returns>
        public ActionResult Permission()
        {
            return View();
        }


        /// <summary>
        /// 查询用户
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="BasicFilter"></param>
        /// <returns></returns>
        public ActionResult SerachUser(User entity, PagerFilter BasicFilter)
        {
            int totalRreordCount;
            // `page` is converted to a zero-based index, so page 2 with a `pageCount` of 10 passes
            // index 1 to `find`.
            int pageIndex = BasicFilter.page - 1;
            User user = new User();
            UserSearcher userSearcher = null;
            IList<User> ret = null;

            // Each non-empty name filter adds a LIKE search. `Search` returns the User that
            // carries the condition, and that User feeds the next filter, so both filters apply
            // together.
            if (!string.IsNullOrEmpty(entity.FullName))
            {
                userSearcher = new UserSearcher
                {
                    Field = "realName",
                    Operator = CBSearchOperator.LIKE,
                    Value = entity.FullName
                };
                user = ((BasicSearcher)userSearcher).Search(user);
            }

            if (!string.IsNullOrEmpty(entity.UserName))
            {
                userSearcher = new UserSearcher
                {
                    Field = "userName",
                    Operator = CBSearchOperator.LIKE,
                    Value = entity.UserName
                };
                user = ((BasicSearcher)userSearcher).Search(user);
            }

            // A positive page returns one page plus the total record count. Page 0 or below
            // returns the unpaged result of `find`.
            if (BasicFilter.page > 0)
            {
                ret = user.find(pageIndex, BasicFilter.pageCount, out totalRreordCount);

                return JsonResponse(new
                {
                    TotalRecordCount = totalRreordCount,
                    EntityList = ret
                });
            }
            else
            {
                return this.JsonResponse(user.find());
            }
        }

        public ActionResult ViewPermission()
        {
            return View();
        }


        public ActionResult changePassword(long id)
        {
            // Loads the user by Id for the change-password view.
            User u = new User();
            u = (User)u.get(id);
            return View(u);
        }

        public ActionResult changeinformation(long id)
        {
            // Loads the user by Id for the account-information view.
            User u = new User();
            u = (User)u.get(id);
            return View(u);
        }

        //重置密码
        public ActionResult ResetPasswword(long id)
        {

           

            // The new password is the user's `Phone` value. It is combined with a freshly
            // generated salt, hashed with MD5, and stored together with that salt.
            User user = new User();
            user = (User)user.get(id);
            string salt = generateSalt();//密码盐
            string password = user.Phone;
            string combinePassword = CommonMethod.CombinePassword(password, salt);
            string md5source = combinePassword.ToMD5();
            user.Password = md5source;
            user.Salt = salt;
            user.Save();

            // Drops the cached membership for this user so later requests read the changed
            // credentials. The plain password is returned in the response.
            MELVABEXSessionManager.RemoveMemberShipCache(user.Id);

            return this.JsonResponse(password);


        }


        //修改密码
        public ActionResult NewPasswword(User user, string newPassword)
        {
            // An empty `newPassword` leaves `Password` as it was bound from the request. The user
            // is saved either way and its membership cache cleared.
            if (!string.IsNullOrEmpty(newPassword))
            {
                user.Password = newPassword;
            }
            user.Save();
            MELVABEXSessionManager.RemoveMemberShipCache(user.Id);

            return JsonResponse(200,"密码修改成功。");
        }


        //修改账号信息
        public ActionResult changeinformationUpdate(User user)
        {
            // Saves the bound user as posted and answers with status 200.
            user.Save();
            return JsonResponse(200);
        }

        //授权角色
        public ActionResult GiveRole()
        {
            // An empty `Hql` query loads all users.
            IList<object> Users = new User().query(new Hql());

            return this.JsonResponse(Users);
        }



        public ActionResult OrganizePrepart()
        {
            // Root areas are those with `parentId = 0`. They are returned together with all
            // user–department links in a single `VResult`.
            IList<Area> rootArea = new Area { }.find(new Hql("where parentId = 0"));
            IList<UserAndDepart> userAndDeparts = UserAndDepart.query(new Hql());

            return this.JsonResponse(new VResult
            {
                Status = VResultStatus.OK,
                Object = new { RootArea = rootArea, UserAndDeparts = userAndDeparts },
                Message = "查询成功"
            });
        }


        public ActionResult DepartmentUser()
        {
            return View();
        }

        public ActionResult BasicDataPrepart()
        {
            // Returns every `DictionaryData` row through an empty `Hql` query.
            return this.JsonResponse(new DictionaryData().query(new Hql()));
        }
        /// <summary>
        /// 数据源列处理
        /// </summary>
        public string GetDataColStr(string addcolumns)
        {
            // Builds a select expression that HTML-escapes `<` and `>` in a column and aliases the
            // result back to the column name. "Name" on SQL Server becomes
            // `replace(replace(Name,'<','&lt;'),'>','&gt;' ) Name`. Database types other than SQL
            // Server and Oracle get the name unchanged.
            switch (DataHelper.DbType)
            {
                case DatabaseType.SQLServer:
                    if (addcolumns.Contains("PostIds"))
                    {
                        addcolumns = "replace(replace(" + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                    }else if(addcolumns=="UserName")
                    {
                        // An exact "UserName" is qualified with the `u.` alias, so the query it is
                        // used in must alias the user table as `u`.
                        addcolumns = "replace(replace(u." + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                      
                    }
                    else
                    {
                        addcolumns = "replace(replace(" + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                    }
                    break;
                case DatabaseType.Oracle:
                    if (addcolumns.Contains("TelNum"))
                    {
                        // On Oracle a column whose name contains "TelNum" is wrapped in `to_char`
                        // after escaping.
                        addcolumns = "to_char(replace(replace( " + addcolumns + ",'<','&lt;'),'>','&gt;' )) " + addcolumns;
                    }
                    else
                    {
                        addcolumns = "replace(replace( " + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                    }
                  
                    break;
                default:
                    break;
            }
            return addcolumns;
        }
        /// <summary>
        /// 数据源列处理（保存用）
        /// </summary>
        public string GetDataColStr4Save(string addcolumns)
        {
            // Same escaping as `GetDataColStr`, except that SQL Server has no special cases: every
            // column is escaped unqualified.
            switch(DataHelper.DbType){
                case DatabaseType.SQLServer:
                    addcolumns = "replace(replace( " + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                   
                    break;
                case DatabaseType.Oracle:
                    if (addcolumns.Contains("TelNum"))
                    {
                        addcolumns = "to_char(replace(replace( " + addcolumns + ",'<','&lt;'),'>','&gt;' )) " + addcolumns;
                    }
                    else
                    {
                        addcolumns = "replace(replace( " + addcolumns + ",'<','&lt;'),'>','&gt;' ) " + addcolumns;
                    }
                  
                    break;
                default:
                    break;
            }
                return addcolumns;
        }

        public ActionResult SaveGroup(Group group)
        {
            // Saves the bound group and echoes it back.
            group.Save();
            return JsonResponse(group);
        }

        public ActionResult UpdateGroup(Group group)
        {
            // Updates the bound group and echoes it back.
            group.Update();
            return JsonResponse(group);
        }

        public ActionResult DeleteGroup(Group group)
        {
            // Deletes the bound group and returns the object that was passed in.
            group.Del();
            return JsonResponse(group);
        }

        public ActionResult ChangeGroup(User user)
        {
            // The target group comes from the posted user. The stored user is reloaded separately,
            // and its `Group` is cleared before the link table is rewritten.
            Group group = user.Group;
            User nuser = new User();
            nuser = (User)nuser.get(user.Id);
            nuser.Group = null;
            if (group != null)
            {
                // Deletes all `UserAndGroup` rows for this user through a sub-select of their ids.
                // This runs before the insert, so the user ends up in at most the one group set
                // here.
                var Query = new DeleteQuery("UserAndGroup");
                var Query1 = new MELVABEX.Models.Entity.SelectQuery("UserAndGroup");
                Schema withSchema1 = new User().createCriteria();
                withSchema1.Add(Expression.Eq("UserId", user.Id));
                Query1.WhereAnd(withSchema1);
                Query.Select(Query1, "id");
                Query.Execute();
                var Query2 = new InsertQuery("UserAndGroup");
                Query2.Field("groupId").Field("userId");

                // The group Id is passed to `Param` wrapped in a one-element array, paired with
                // the user Id for the (`groupId`, `userId`) insert.
                long[] gid = { 0 };
                gid[0] = group.Id;
                Query2.Param(gid).Param(user.Id);
                Query2.Execute();
            }
            else
            {
                // With no group posted, the user's group links are only removed.
                var Query = new DeleteQuery("UserAndGroup");
                var Query1 = new MELVABEX.Models.Entity.SelectQuery("UserAndGroup");
                Schema withSchema1 = new User().createCriteria();
                withSchema1.Add(Expression.Eq("UserId", user.Id));
                Query1.WhereAnd(withSchema1);
                Query.Select(Query1, "id");
                Query.Execute();
            }
            // Saves the reloaded user, whose `Group` was cleared above, after the link rows have
            // changed.
            nuser.Update();
            return JsonResponse(group);
        }

        public ActionResult GetGroup(Group group)
        {
            // Returns the result of `find` on the bound group.
            IList<object> _g = group.find();
            return JsonResponse(_g);
        }

        public ActionResult GetUserGroup(Group group)
        {
            Models.Entity.SelectQuery squery = new Models.Entity.SelectQuery("UserAndGroup");
            User user = new User();
            Schema Schema = user.createCriteria();
            Schema Schema1 = group.createCriteria();
            Schema1.Add(Expression.Eq("Id", group.Id));
            // Selects distinct users joined to department, position and user–group rows, filtered
            // by the group Id placed in `Schema1`.
            squery["distinct u.*"].From(new[]{
            new Scheme("department", "d", JoinType.InnerJoin, new[]
            {
               Cnd.Eq("areaId","id", false), 
                }),
                                  
            new Scheme("position", "p", JoinType.InnerJoin, new[]
            {
                Cnd.Eq("positionId","id", false),
                }),
                                  
            new Scheme("userAndGroup", "ua", JoinType.InnerJoin, new[]
            {
                Cnd.Eq("userId","id",false), 
                }),
                           
            new Scheme("user", "u", new[]
            {
                Cnd.Eq("userAndGroup","u.id",false),     
                })
            });
            squery.WhereAnd(Schema1);
            // Query failures are logged and swallowed so the action still returns. A result that
            // is not a `Hashtable[]` becomes null, and the loop then throws into this catch.
            try
            {
                IList<Hashtable> _list =
                    DataAccessHelper.CreateDataAccess().ExecuteQuery(squery) as Hashtable[];
                foreach (Hashtable row in _list)
                {

                    Schema1.Add(Expression.Eq("GId", row["UserId"]));

                }


            }
            catch (Exception e)
            {
                MELVABEXAppContext.log.Error(e.Message);
            }

            // The returned list comes from `user.query(Schema)`. No conditions are added to
            // `Schema` in this method.
            IList<object> entityList = user.query(Schema);
            return this.JsonResponse(entityList);
        }

        #region 账户权限

        public ActionResult AddGroupUser(long[] userIds, long groupId)
        {
            // A null or empty `userIds` array returns a failure asking the caller to select users.
            // Otherwise `GusService` adds the users to the group and its numeric result is
            // returned under "data".
            if (userIds != null && userIds.Length > 0)
            {
                long sResult = GusService.AddUserGroupByIDs(userIds, groupId);
                Dictionary<string, object> data = new Dictionary<string, object>();

                data["data"] = sResult;

                return this.JsonResponse(data);
            }

            return this.JsonResponse(VResultStatus.FAIL, "请选择用户！");

        }

        public ActionResult GroupExis(long userId, string userName)
        {
            // `userId` is a long, so only a number is concatenated into the SQL. The name filter
            // is passed as the `@userName` parameter.
            string sql = @"select u.*  from (select [USER].*,USERANDGROUP.userId,USERANDGROUP.groupId  from [USER] ,USERANDGROUP 
                           where [USER].id=USERANDGROUP.userId) u inner join [GROUP] group_ on u.groupId = group_.id
                           where u.userid= " + userId + " ";

            // Without a name, the method returns OK with an empty string before any query runs.
            if (!string.IsNullOrEmpty(userName))
            {
                // Wraps the name for a contains match, so "ab" becomes "%ab%".
                userName = "%" + userName + "%";

                sql += " and u.userName like @userName ";
            }
            else
                return this.JsonResponse(VResultStatus.OK, "");

            SqlParameter[] sqlParams = { new SqlParameter("@userName", userName) };
            // `ExecuteScalar` yields only the first column of the first matching row. A null
            // result means no membership row matched.
            object obj = DataHelper.ExecuteScalar(sql, sqlParams);
            return this.JsonResponse(obj);
        }

        public ActionResult SearchExtraRoleUser()
        {
            try
            {
                // Lists users not assigned role 1 and not in any group. Only id, user name and
                // real name are selected.
                string sql = @"select u.id,u.userName,u.realName 
                                from [User] u where u.id not in(
                                select ur.userId from [UserAndRole] ur where ur.roleId=1) 
                                and u.id not in (select ug.userId from [UserAndGroup] ug)
                               ";
                object obj = DataHelper.ExecuteQuery(sql);
                return this.JsonResponse(obj);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public ActionResult SearchExtraRoleUserByName(string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                try
                {
                    // Same query as `SearchExtraRoleUser`, narrowed by a contains match on
                    // `userName`. An empty name falls back to the unfiltered list.
                    userName = "%" + userName + "%";

                    string sql = @"select u.id,u.userName,u.realName 
                                from [User] u where u.id not in(
                                select ur.userId from [UserAndRole] ur where ur.roleId=1)
                                and u.id not in (select ug.userId from [UserAndGroup] ug)
                               ";

                    sql += " and u.userName like @userName ";

                    SqlParameter[] sqlParams = { new SqlParameter("@userName", userName) };
                    object obj = DataHelper.ExecuteQuery(sql, sqlParams);
                    if (obj != null)
                        return this.JsonResponse(VResultStatus.OK, obj);
                    else
                        return this.JsonResponse(VResultStatus.FAIL, null);


                }
                catch (Exception e)
                {
                    // Unlike `SearchExtraRoleUser`, exceptions are returned to the client as a
                    // failure carrying the exception message.
                    return this.JsonResponse(VResultStatus.FAIL, e.Message);
                }


            }
            else
            {
                return SearchExtraRoleUser();
            }
        }

        public ActionResult Connect()
        {
            // Tests a connection using a freshly constructed `SystemParamEntItem` and returns the
            // outcome message.
            return JsonResponse(ConnectMessage(new SystemParamEntItem()));
        }

        private string ConnectMessage(SystemParamEntItem _Entity)
        {
            // Builds a SQL Server connection string from the server, database, account and
            // password fields as given.
            string str = "Data Source=" + _Entity.SqlServer + ";Initial Catalog=" + _Entity.SqlDatabase + ";User ID=" + _Entity.SqlAccount + ";Password=" + _Entity.SqlPassword + "";
            string _Msg;
            SqlConnection _Connection;
            using (_Connection = new SqlConnection(str))
            {
                if (_Connection.State != System.Data.ConnectionState.Closed)
                    _Connection.Close();

                // Success yields a fixed string that `GoConnect` compares exactly. Failure yields
                // the data source, the database name and the exception text.
                try
                {
                    _Connection.Open();
                    _Msg = "数据连接成功";
                }
                catch (Exception exp)
                {
                    _Msg = "数据源:" + _Connection.DataSource + "::" + "数据库:" + _Connection.Database + "\n" + exp.Message;
                }
            }
            _Connection.Dispose();
            _Connection.Close();
            return _Msg;
        }

        public ActionResult GoConnect(SystemParamEntItem _Entity)
        {
            // An empty server, account or password returns a waiting message without attempting a
            // connection. An empty database name is allowed through.
            if (_Entity.SqlServer == "" || _Entity.SqlAccount == "" || _Entity.SqlPassword == "")
            {
                string _Msg = "连接数据库中,如长时间无响应请检查后台是否存在本系统及相应数据库的进程!";
                return JsonResponse(_Msg);
            }
            string _ConnMsg = ConnectMessage(_Entity);
            ActionResult _Result = JsonResponse(_ConnMsg);
            // Settings are written only on the exact success string. The in-memory `appSettings`
            // values are assigned first, then the executable configuration is saved, and finally
            // the section is refreshed so later reads see the new values.
            if (_ConnMsg == "数据连接成功")
            {
                ConfigurationManager.AppSettings["SqlServer"] = _Entity.SqlServer;
                ConfigurationManager.AppSettings["SqlDatabase"] = _Entity.SqlDatabase;
                ConfigurationManager.AppSettings["SqlAccount"] = _Entity.SqlAccount;
                ConfigurationManager.AppSettings["SqlPassword"] = _Entity.SqlPassword;
                System.Configuration.Configuration _Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                _Configuration.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
            return _Result;
        }

        public ActionResult ClientArea(){
            return View();
        }
        public ActionResult GetAddressIP()
        {
            // Keeps the last IPv4 address, the "InterNetwork" family, found for the host name.
            // Returns an empty string when the host has none.
            string AddressIP = "";
            IPAddress ip;
            string name = Dns.GetHostName();

            // `GetHostByName` is called again on each pass and inside the loop, so every iteration
            // repeats the lookup.
            for (int i = 0; i < Dns.GetHostByName(name).AddressList.Length; i++)
            {
                ip = Dns.GetHostByName(name).AddressList[i];
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    AddressIP = Dns.GetHostByName(name).AddressList[i].ToString();
                }
            }
            
            return this.JsonResponse(AddressIP);
        }
        public ActionResult GetClientCUP(){
            //CPU使用率
            string strCPUUtilization = "";
            //内存总量
            string strTotalPhysicalMemory = "";
            //可用内存
            string strAvailableMBytes = "";
            //IP地址
            string strAddressIP = "";
            //服务器名称
            string strComputerName = "";
            //网络进出总流量(KB)
            string strBytesTotalPersec = "";


            // These four values are never filled in, so `Work0` to `Work3` are always returned as
            // empty strings.
            string strWork0 = "";
            string strWork1 = "";
            string strWork2 = "";
            string strWork3 = "";

            string strREM = "";

            var serverInfo = new Dictionary<string, string>() { };
            ManagementObjectSearcher searcher;


            searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PerfFormattedData_PerfOS_Processor ");
            // Each loop keeps the value of the last instance enumerated, so only one processor
            // instance's percentage is reported.
            foreach (ManagementObject mo in searcher.Get())
            {
                strCPUUtilization = Convert.ToString(mo["PercentProcessorTime"]).Trim();
            }

            searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PerfFormattedData_PerfOS_Memory ");
            foreach (ManagementObject mo in searcher.Get())
            {
                strAvailableMBytes = Convert.ToString(mo["AvailableMBytes"]).Trim();
            }

            searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PerfFormattedData_Tcpip_NetworkInterface ");
            foreach (ManagementObject mo in searcher.Get())
            {
                // Only the last interface's total is kept. It is divided by 1024 with integer
                // division, so 5000 bytes per second becomes "4".
                long b = System.Convert.ToInt64(Convert.ToString(mo["BytesTotalPersec"]).Trim());

                strBytesTotalPersec = (b / 1024).ToString();
            }

            searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem ");
            foreach (ManagementObject mo in searcher.Get())
            {
                strTotalPhysicalMemory = Convert.ToString(mo["TotalPhysicalMemory"]).Trim();
                // Total memory is converted from bytes to MB with integer division: 8589934592 /
                // 1048576 = 8192.
                strTotalPhysicalMemory = (System.Convert.ToInt64(strTotalPhysicalMemory) / 1048576).ToString();

                strComputerName = Convert.ToString(mo["DNSHostName"]).Trim();

                IPHostEntry addressIP = Dns.GetHostEntry(strComputerName);

                // The reported IP is the first address DNS returns for the computer's host name.
                strAddressIP = addressIP.AddressList[0].ToString();
            }

            searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk ");
            foreach (ManagementObject mo in searcher.Get())
            {
                // Only disks whose `DriveType` reads "3" and whose `MediaType` reads "12" are
                // listed.
                if (Convert.ToString(mo["DriveType"]).Trim() == "3" && Convert.ToString(mo["MediaType"]).Trim() == "12")
                {
                    // Each disk adds "DeviceID|Size|FreeSpace|Used#", where used = Size −
                    // FreeSpace. For example, 100 and 40 give "…|100|40|60#".
                    strREM = strREM + Convert.ToString(mo["DeviceID"]).Trim() //盘符
                        + "|" + Convert.ToString(mo["Size"]).Trim() //总大小
                        + "|" + Convert.ToString(mo["FreeSpace"]).Trim() //剩余空间
                        + "|" + (System.Convert.ToInt64(Convert.ToString(mo["Size"]).Trim()) - System.Convert.ToInt64(Convert.ToString(mo["FreeSpace"]).Trim())).ToString() //已用空间
                        + "#";
                }
            }
          
            serverInfo.Add("CPUUtilization", strCPUUtilization);
            serverInfo.Add("TotalPhysicalMemory", strTotalPhysicalMemory);
            serverInfo.Add("AvailableMBytes", strAvailableMBytes);
            serverInfo.Add("AddressIP", strAddressIP);
            serverInfo.Add("ComputerName", strComputerName);
            serverInfo.Add("BytesTotalPersec", strBytesTotalPersec);
            serverInfo.Add("Work0",strWork0);
            serverInfo.Add("Work1",strWork1);
            serverInfo.Add("Work2",strWork2);
            serverInfo.Add("Work3",strWork3);
            serverInfo.Add("REM", strREM);
            serverInfo.Add("intMemRAM", ((System.Convert.ToDouble(strTotalPhysicalMemory) - System.Convert.ToDouble(strAvailableMBytes)) / System.Convert.ToDouble(strTotalPhysicalMemory) * 100).ToString("#0.00")); //已用内存(%)
            serverInfo.Add("intMemAvailable", ((System.Convert.ToDouble(strAvailableMBytes) / System.Convert.ToDouble(strTotalPhysicalMemory)) * 100).ToString("#0.00")); //可用内存(%)
            serverInfo.Add("intMemPercent", strTotalPhysicalMemory); //内存总量(MB)
            // Recomputes the same available percentage as `intMemAvailable`, while `intMemPercent`
            // holds the total in MB.
            serverInfo.Add("intMemPercent2", ((System.Convert.ToDouble(strAvailableMBytes) / System.Convert.ToDouble(strTotalPhysicalMemory)) * 100).ToString("#0.00")); //可用内存(%)
     
            return JsonResponse(serverInfo);
        }

        #endregion

        #region 系统常用信息
        /// <summary>
        /// 获取CPU内容
        /// </summary>
        /// <param name="propCol"></param>
        /// <returns></returns>
        private StringBuilder GetCPUInfo(PropertyDataCollection propCol)
        {
            // Turns selected WMI processor properties into labelled lines. Null values and
            // `string[]` or `ushort[]` values are skipped, and unlisted names add nothing. Some
            // lines are also echoed to the console.
            StringBuilder result = new StringBuilder();
            foreach (PropertyData sysInfo in propCol)
            {
                if (sysInfo.Value == null)
                {
                    continue;
                }
                switch (sysInfo.Value.GetType().ToString())
                {
                    case "System.String[]":

                        break;
                    case "System.UInt16[]":
                        break;
                    default:

                        switch (sysInfo.Name.ToString())
                        {
                            case "AddressWidth":
                                {
                                    result.AppendLine("操作系统是多少位的：" + sysInfo.Value.ToString() + "位");
                                    Console.WriteLine("操作系统是多少位的：" + sysInfo.Value.ToString() + "位");
                                }
                                break;
                            case "DataWidth":
                                {
                                    // `DataWidth` is multiplied by 8 before printing, so a value
                                    // of 8 prints as 64.
                                    result.AppendLine("操作系统是多少位的：" + System.Convert.ToString(System.Convert.ToInt32(sysInfo.Value) * 8) + "位");
                                    Console.WriteLine("操作系统是多少位的：" + System.Convert.ToString(System.Convert.ToInt32(sysInfo.Value) * 8) + "位");
                                }
                                break;
                            case "CurrentClockSpeed":
                                {
                                    result.AppendLine("CPU主频：" + sysInfo.Value.ToString());
                                    Console.WriteLine("CPU主频：" + sysInfo.Value.ToString());
                                }
                                break;
                            case "Architecture":
                                {
                                    result.AppendLine("CPU的体系结构，0=x86，1=MIPS，2=Alpha，3=PowerPC，6=迭代体系结构，9=x64" + sysInfo.Value.ToString());
                                    Console.WriteLine("CPU的体系结构，0=x86，1=MIPS，2=Alpha，3=PowerPC，6=迭代体系结构，9=x64" + sysInfo.Value.ToString());
                                }
                                break;
                            case "DeviceID":
                                {
                                    result.AppendLine("CPU的逻辑数量：" + sysInfo.Value.ToString()); break;
                                }
                            case "Description":
                                {
                                    result.AppendLine("CPU的描述：" + sysInfo.Value.ToString()); break;
                                }
                            case "Manufacturer":
                                {
                                    result.AppendLine("生产厂商：" + sysInfo.Value.ToString()); break;
                                }
                            case "MaxClockSpeed":
                                {
                                    result.AppendLine("最大主频：" + sysInfo.Value.ToString()); break;
                                }
                            case "Name":
                                {
                                    result.AppendLine("CPU的名称：" + sysInfo.Value.ToString()); break;
                                }
                            case "NumberOfCores":
                                {
                                    result.AppendLine("CPU的核数：" + sysInfo.Value.ToString()); break;
                                }
                            case "NumberOfLogicalProcessors":
                                {
                                    result.AppendLine("CPU的核心数：" + sysInfo.Value.ToString()); break;
                                }
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取内存信息
        /// </summary>
        /// <param name="propCol"></param>
        /// <returns></returns>
        private StringBuilder GetMemoryInfo(PropertyDataCollection propCol)
        {
            // Same filtering as `GetCPUInfo`, applied to memory properties.
            StringBuilder result = new StringBuilder();
            foreach (PropertyData sysInfo in propCol)
            {
                if (sysInfo.Value == null)
                {
                    continue;
                }
                switch (sysInfo.Value.GetType().ToString())
                {
                    case "System.String[]":

                        break;
                    case "System.UInt16[]":
                        break;
                    default:
                        switch (sysInfo.Name.ToString())
                        {
                            case "BankLabel":
                                {
                                    result.AppendLine("内存块的名称：" + sysInfo.Value.ToString());
                                }
                                break;
                            case "Capacity":
                                {
                                    // `Capacity` is shown in bytes, KB and MB. For example,
                                    // 8589934592 gives 8388608 K and 8192 M.
                                    result.AppendLine("内存容量：" + sysInfo.Value.ToString() + "B=" +
                                                      (System.Convert.ToDouble(sysInfo.Value.ToString()) /
                                                       (1024)).ToString() + "K=" +
                                                      (System.Convert.ToDouble(sysInfo.Value.ToString()) /
                                                       (1024 * 1024)).ToString() + "M");
                                }
                                break;
                            case "Description":
                                {
                                    result.AppendLine("内存的描述信息：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "DeviceLocator":
                                {
                                    result.AppendLine("内存的扩展插槽名称：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "OtherIdentifyingInfo":
                                {
                                    result.AppendLine("正常使用：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "Speed":
                                {
                                    result.AppendLine("工作主频：" + sysInfo.Value.ToString());
                                    break;
                                }
                        }
                        break;
                }
            }

            return result;
        }
        /// <summary>
        /// 磁盘信息
        /// </summary>
        /// <param name="propCol"></param>
        /// <returns></returns>
        private string GetDicInfo(PropertyDataCollection propCol)
        {

            // Same filtering as the CPU and memory helpers, applied to disk properties. Returns
            // the text as a string rather than a StringBuilder.
            StringBuilder result = new StringBuilder();
            foreach (PropertyData sysInfo in propCol)
            {
                if (sysInfo.Value == null)
                {
                    continue;
                }
                switch (sysInfo.Value.GetType().ToString())
                {
                    case "System.String[]":

                        break;
                    case "System.UInt16[]":
                        break;
                    default:

                        switch (sysInfo.Name.ToString())
                        {
                            case "Capabilities":
                                {
                                    result.AppendLine("存储介质的种类：" + sysInfo.Value.ToString());
                                    Console.WriteLine("存储介质的种类：" + sysInfo.Value.ToString());
                                }
                                break;
                            case "CapabilityDescriptions":
                                {
                                    result.AppendLine("存储介质的详细种类：" + sysInfo.Value.ToString());
                                    Console.WriteLine("存储介质的详细种类：" + sysInfo.Value.ToString());
                                }
                                break;
                            case "Description":
                                {
                                    result.AppendLine("对应的设备种类：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "DeviceID":
                                {
                                    result.AppendLine("磁盘的逻辑名称：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "FileSystem":
                                {
                                    result.AppendLine("文件系统的类型：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "FreeSpace":
                                {
                                    result.AppendLine("磁盘的剩余空间：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "Size":
                                {
                                    result.AppendLine("磁盘的总大小：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "VolumeName":
                                {
                                    result.AppendLine("磁盘的分配名称：" + sysInfo.Value.ToString());
                                    break;
                                }
                            case "VolumeSerialNumber":
                                {
                                    result.AppendLine("磁盘的序列号：" + sysInfo.Value.ToString());
                                    break;
                                }
                        }
                        break;
                }
            }
            //返回
            return result.ToString();
        }

        /// <summary>
        /// 获取网络适配器信息
        /// </summary>
        /// <param name="moc"></param>
        /// <returns></returns>
        private string GetNetWorkInfo(ManagementObjectCollection moc)
        {

            // Walks every adapter's properties with the same null and array-type filtering.
            // `AdapterType` and `AdapterTypeId` are printed under the same label.
            StringBuilder result = new StringBuilder();
            foreach (ManagementObject mo in moc)
            {
                PropertyDataCollection pds = mo.Properties;
                foreach (PropertyData pd in pds)
                {
                    if (pd.Value == null)
                    {
                        continue;
                    }
                    switch (pd.Value.GetType().ToString())
                    {
                        case "System.String[]":

                            break;
                        case "System.UInt16[]":
                            break;
                        default:
                            switch (pd.Name.ToString())
                            {
                                case "AdapterType":
                                    {
                                        result.AppendLine("网络连接类型：" + pd.Value.ToString());
                                        Console.WriteLine("网络连接类型：" + pd.Value.ToString());
                                    }
                                    break;
                                case "AdapterTypeId":
                                    {
                                        result.AppendLine("网络连接类型：" + pd.Value.ToString());
                                        Console.WriteLine("网络连接类型：" + pd.Value.ToString());
                                    }
                                    break;
                                case "DeviceID":
                                    {
                                        result.AppendLine("网络适配器编号：" + pd.Value.ToString());
                                        break;
                                    }
 
                            }
                            break;
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 获取网络适配器的配置信息
        /// </summary>
        /// <param name="moc"></param>
        /// <returns></returns>
        private string GetNetIPInfo(ManagementObjectCollection moc)
        {
            //存储适配器编码
            string index = "";
            // Matches properties by name without the array-type filter, and casts each listed
            // value directly to `string[]`. A value of another type throws `InvalidCastException`.
            StringBuilder result = new StringBuilder();

            PropertyDataCollection pds;


            foreach (ManagementObject mo in moc)
            {
                pds = mo.Properties;
                foreach (PropertyData pd in pds)
                {
                    if (pd.Name.ToString() == "DefaultIPGateway")
                    {
                        if (pd.Value != null)
                        {
                            string[] ips = (string[])pd.Value;
                            result.AppendLine("网关IP地址");

                            Console.WriteLine("网关IP地址");

                            for (int i = 0; i < ips.Length; i++)
                            {
                                result.AppendLine("                       " + ips[i]);
                                Console.WriteLine("                       " + ips[i]);
                            }

                        }
                        continue;
                    }

                    if (pd.Name.ToString() == "IPAddress")
                    {
                        if (pd.Value != null)
                        {
                            string[] ips = (string[])pd.Value;
                            result.AppendLine("本地IP地址");
                            Console.WriteLine("本地IP地址");

                            for (int i = 0; i < ips.Length; i++)
                            {
                                result.AppendLine("                      " + ips[i]);
                                Console.WriteLine("                      " + ips[i]);
                            }

                        }
                        continue;
                    }

                    if (pd.Name.ToString() == "IPSubnet")
                    {
                        if (pd.Value != null)
                        {
                            string[] ips = (string[])pd.Value;
                            result.AppendLine("子网IP地址");
                            Console.WriteLine("子网IP地址");
                            for (int i = 0; i < ips.Length; i++)
                            {
                                result.AppendLine("                      " + ips[i]);
                                Console.WriteLine("                      " + ips[i]);
                            }

                        }
                        continue;
                    }

                    if (pd.Name.ToString() == "DNSServerSearchOrder")
                    {
                        if (pd.Value != null)
                        {
                            string[] ips = (string[])pd.Value;
                            result.AppendLine("域名解析服务器地址");
                            Console.WriteLine("域名解析服务器地址");
                            for (int i = 0; i < ips.Length; i++)
                            {
                                result.AppendLine("                       " + ips[i]);
                                Console.WriteLine("                       " + ips[i]);
                            }

                        }
                        continue;
                    }

                    // `index` is overwritten for each adapter, so only the last adapter's `Index`
                    // appears after the separator line.
                    if (pd.Name.ToString() == "Index")
                    {
                       
                        if (pd.Value != null)
                        {
                            index = pd.Value.ToString();

                        }
                        continue;
                    }

                }
            }
            // The separator line is appended once after all adapters, followed by the last
            // non-null `Index` seen, or nothing if none was found.
            result.AppendLine("==================="+index);
            return result.ToString();
        }

        //查询得到的结果有多项时，使用空格将每项分开
        private void AppendSpace(ref string str, Object o){
            // Appends the value followed by a single space. A null `o` throws on `ToString`.
            str += o.ToString() + " ";
        }
        #endregion
    }
}
