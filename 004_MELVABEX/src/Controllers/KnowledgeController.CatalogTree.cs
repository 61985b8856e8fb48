/*
 * Serves two category trees to the client: knowledge categories, which are read in full, and the
 * current user's non-system document categories. The tree loaders sort entities by Sort ascending
 * and attach an OnParseProp handler that writes the Rows property as a flat JArray of id, name,
 * parentId and system objects. The save actions load a category or create one, resolve its parent
 * and build Parents as the ancestor ids joined by semicolons. They then save, record a version row
 * keyed by the category id, and submit. The delete actions first compare the client's version with
 * the sync version and refuse if CBCRMSYNCVERSION shows a change to that id in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json.Linq;
using System.Data;

namespace MELVABEX.Controllers
{
	/// <summary>
	/// 文档知识库控制器
	/// </summary>
	public partial class KnowledgeController : BaseController
	{
		#region 知识分类的管理
		/// <summary>
		/// 读取知识分类列表
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		public ActionResult LoadKnowledgeCatalogTree()
		{
			// Every knowledge category is loaded with no paging or filter, and the ordering by
			// Sort is done in memory after the query.
			SysActionResult ret = new SysActionResult();
            //知识分类前台以树型分类展现，故不做负载处理
            IList<KnowledgeCategory> lstKnowledgeCat = MELVABEXAppContext.GetQueryFactory().NRepository.Find<KnowledgeCategory>(@"from KnowledgeCategory ", null).ToList();
            //按Sort排序 
            lstKnowledgeCat = (from sort in lstKnowledgeCat orderby sort.Sort ascending select sort).ToList<KnowledgeCategory>();

			// The handler is run per property; only Rows is taken over, and the other properties
			// are left alone.
			ret.OnParseProp += (sender, args) =>
				{
					if (args.PropName == "Rows")
					{
						// Handled is set and Rows is added here, so the entity list placed in Data
						// is not written as-is; the client gets the flat row objects built below.
						args.Handled = true;
                        var rows = new JArray();
                        args.JObject.Add("Rows", rows);
                        JObject o;
					    foreach (KnowledgeCategory item in lstKnowledgeCat)
					    {
                            o = new JObject();
                            o.Add("id", item.Id);
                            o.Add("name", item.Name);
                            
                            // Root categories get an empty string rather than an id, so the client
                            // must treat "" as the tree root.
                            if (item.Parent != null)
                            {
                                o.Add("parentId", item.Parent.Id);
                            }
                            else
                            {
                                o.Add("parentId", "");
                            }
                            // Knowledge categories are always reported as non-system.
                            o.Add("system", false);
                        
					        rows.Add(o);
					    }
					  
					}
				};

			// The anonymous object supplies a Rows member, which is the property the handler above
			// waits for.
			ret.Data = new { Rows = lstKnowledgeCat };
			return ret;
		}

		/// <summary>
		/// 新增知识分类
		/// </summary>
		/// <param name="form"></param>
		/// <param name="files"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult SaveKnowledgeCatalog(FormCollection form, IList<HttpPostedFileBase> files)
		{
			//实例化内容管理器
			ICBCRMQueryFactory qdf = MELVABEXAppContext.GetQueryFactory();
			//创建事物处理
			TranRepository tran = (TranRepository)qdf.Repository;

			//实例化模型对象
            KnowledgeCategory knowledge = default(KnowledgeCategory);
			// An empty id in the form means a new category; any other value loads the existing
			// entity to update.
			if (!Toolkit.GetParameter(form, "id", null).Equals(""))
			{
                knowledge = (KnowledgeCategory)qdf.NRepository.FindById(typeof(KnowledgeCategory), (long)Toolkit.GetParameter(form, "id", (int)0));
			}
			else
			{
                knowledge = new KnowledgeCategory();
			}

            knowledge.Name = form["name"];
            // An empty parentId makes the category a root; otherwise the parent is fetched and the
            // ancestor path is derived from it.
            if (!form["parentId"].Equals(""))
            {
                knowledge.Parent = (KnowledgeCategory)qdf.NRepository.FindById(typeof(KnowledgeCategory), (long)Toolkit.GetParameter(form, "parentId", (long)0));

                //知识分类的父分类
                if (knowledge.Parent.Parents == null)
                {
                    // A parent with no Parents is itself a root, so the path is just its id:
                    // parent 3 gives "3".
                    knowledge.Parents = knowledge.Parent.Id.ToString();
                }
                else
                {
                    // The parent's path is extended by the parent's own id: a parent 7 with
                    // Parents "3" gives "3;7".
                    knowledge.Parents = knowledge.Parent.Parents + ";" + knowledge.Parent.Id.ToString();
                }
            }
            else
            {
                // Root state is kept in three fields at once: ParentId 0, no Parent and no Parents
                // path.
                knowledge.ParentId = 0;
                knowledge.Parent = null;
                 knowledge.Parents = null;
            }

			SysActionResult ret = new SysActionResult();
			// Result is set to true before the save and is never set to false in this method.
			ret.Result = true;        //标明返回客户端，并返回客户端表单类型的数据和操作的相关信息

			// the writes below commit through the repository
			{
				//进行保存操作
				tran.Repository.Save(knowledge);		//保存主表信息
				// Runs after Save and keys the version row by the category Id as a string, which
				// is the value the delete's version check matches against ONDATA.
				tran.Repository.UpdateVersion("KnowledgeCategory", knowledge.Id.ToString());		//升级版本状态记录

				//提交事物
				tran.SubmitChange();
			}


			//设置返回结果
			ret.OnParseProp += (sender, args) =>
				{
                    if (args.PropName == "Data")
                    {
                        args.Handled = true;
                        JObject o = new JObject();
                        o.Add("id", knowledge.Id);
                        o.Add("name", knowledge.Name);
                        // The response always sends parentId as an empty string, whatever parent
                        // was actually saved.
                        o.Add("parentId","");
                        args.JObject.Merge(o);
                    }
					    
				};


			// Data holds only the id; the handler merges id, name and parentId into the outgoing
			// object under the Data property.
			ret.Data = new { Data = knowledge.Id };
			return ret;

		}
        /// <summary>
        /// 删除当前知识分类
        /// </summary>
        /// <param name="form"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DeleteKnowledgeCatalog(FormCollection form, IList<HttpPostedFileBase> files)
        {
            // A missing id falls back to 0.
            long id = (long)Toolkit.GetParameter(form, "id", (int)0);//获取知识分类ID
            long parentId = 0;   //当前知识分类父类ＩＤ
             //实例化内容管理器
            ICBCRMQueryFactory qdf = MELVABEXAppContext.GetQueryFactory();
            KnowledgeCategory doc = (KnowledgeCategory)qdf.NRepository.FindById(typeof(KnowledgeCategory), id);
            if (doc != null)
            {
                // parentId stays 0 when the category is a root or was not found.
                if (doc.Parent != null)
                {
                    parentId = doc.Parent.Id;
                }
            }

            SysActionResult ret = new SysActionResult();
            ret.Result = true;
            string sql = null;

            //客户端最新的一次版本号
            long lastClientVersion = Toolkit.GetParameter(form, "version", (int)0);
            long curVersion;
            // The sync check runs only when the server's version is newer than the one the client
            // last saw. Example: client 10, server 15 looks for version rows 11 through 15.
            if ((curVersion = qdf.Repository.GetMELVABEXSyncVersion()) > lastClientVersion)
            {
                // Matches version rows for this category id in the KnowledgeCategory table within
                // the range (lastClientVersion, curVersion].
                sql = string.Format(@"select cbcrmsv.ONDATA from CBCRMSYNCVERSION cbcrmsv where cbcrmsv.VERSION > {0} and 
										cbcrmsv.ONDATA = '{1}' and cbcrmsv.TABLENAME = 'KnowledgeCategory'  and
cbcrmsv.VERSION <= {2} ", lastClientVersion, doc.Id, curVersion);

                
                System.Data.DataTable dataSource = qdf.NRepository.Find(sql).Tables[0];

                // Any matching row means another change touched this category after the client
                // loaded it, so the delete is refused with a message and nothing is written.
                if (dataSource.Rows.Count > 0)
                {
                    ret.Result = false;
                    ret.Message = "当前文档分类已发生变更。";
                    return ret;
                }
            }

             // the delete commits through the repository, the version (queued) at SubmitChange
             {
                 // The version row is recorded before the delete, so clients can see that this id
                 // changed.
                 qdf.Repository.UpdateVersion("KnowledgeCategory", doc.Id.ToString());
                 //进行删除操作
                 qdf.NRepository.Delete(doc); //删除当前知识分类
                 qdf.Repository.SubmitChange();
             }
       

            //设置返回结果
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Data")
                {
                    args.Handled = true;
                    JObject o = new JObject();
                    o.Add("id", id);
                    // The client gets the former parent's id back so that it can update that node,
                    // or 0 for a root.
                    o.Add("parentId",parentId);
                    args.JObject.Merge(o);
                }

            };


            ret.Data = new { Data = id };
            return ret;

        }

		#endregion 知识分类的管理

		#region 知识分类列表
		/// <summary>
		/// 知识分类列表读取
		/// </summary>
		/// <param name="queryBuilder"></param>
		/// <returns></returns>
		[HttpGet]
		public ActionResult LoadKnowledgeCategory(ICBCRMQueryFactory factory)
		{

			// Unlike the tree loaders, this one skips categories in the recycle bin and orders by
			// Sort descending.
			var list = factory.Query<KnowledgeCategory>().Where(c => !c.InRecycleBin).OrderByDescending(c => c.Sort).ToList();

			// Returns the entity list directly through ToJson, with empty strings for the two text
			// arguments and no extra data.
			return ToJson(true, "", "", list, null);

		}
          #endregion 知识分类列表


        #region 文档知识常用类别

        #region 常用分类操作
        /// <summary>
        /// 文档知识类别节点树结构
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult LoadKnowledgeCatalogNodeTree()
        {
            SysActionResult ret = new SysActionResult();
            // The HQL binds :id to the session user's id, so only that user's non-system document
            // categories are returned.
            IList<DocCategory> lstDocCategory = MELVABEXAppContext.GetQueryFactory().NRepository.Find<DocCategory>("from DocCategory where IsSystem =false and LoginUser.Id=:id ", new Dictionary<string, object> { { "id", MELVABEXSessionManager.Identity().Current.Id } }).ToList();
            //按Sort排序 
            lstDocCategory = (from sort in lstDocCategory orderby sort.Sort ascending select sort).ToList<DocCategory>();

           ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Rows")
                {
                    args.Handled = true;
                    var rows = new JArray();
                    args.JObject.Add("Rows", rows);
                    JObject o;
                    foreach (DocCategory item in lstDocCategory)
                    {
                        o = new JObject();
                        o.Add("id", item.Id);
                        o.Add("name", item.Name);
                 
                        if (item.Parent != null)
                        {
                            // Emits the stored ParentId rather than Parent.Id; the save action
                            // sets both fields.
                            o.Add("parentId", item.ParentId);
                        }
                        else
                        {
                            o.Add("parentId", "");
                        }
                        // The query filters on IsSystem = false, so every row here reports false.
                        o.Add("system", item.IsSystem);

                        rows.Add(o);
                    }

                }
            };

            // As in the knowledge tree, the Rows member triggers the handler, which replaces the
            // entity list with plain row objects.
            ret.Data = new { Rows = lstDocCategory };
            return ret;
        }

        /// <summary>
        /// 文档分类新增操作
        /// </summary>
        /// <param name="form"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SaveKnowledgeCatalogNode(FormCollection form, IList<HttpPostedFileBase> files)
        {
            //实例化内容管理器
            ICBCRMQueryFactory qdf = MELVABEXAppContext.GetQueryFactory();
            //创建事物处理
            TranRepository tran = (TranRepository)qdf.Repository;

            //实例化模型对象
            DocCategory doc = default(DocCategory);
            // Same create-or-update rule as the knowledge save: an empty id creates a new
            // DocCategory.
            if (!Toolkit.GetParameter(form, "id", null).Equals(""))
            {
                doc = (DocCategory)qdf.NRepository.FindById(typeof(DocCategory), (long)Toolkit.GetParameter(form, "id", (int)0));
            }
            else
            {
                doc = new DocCategory();
            }

            doc.Name = form["name"];
            if (!form["parentId"].Equals(""))
            {
                doc.Parent = (DocCategory)qdf.NRepository.FindById(typeof(DocCategory), (long)Toolkit.GetParameter(form, "parentId", (long)0));
                doc.ParentId = doc.Parent.Id; // the trees and the delete read the parent by ParentId
                //文档分类的父分类
                if (doc.Parent.Parents == null)
                {
                    doc.Parents = doc.Parent.Id.ToString();
                }
                else
                {
                    doc.Parents = doc.Parent.Parents + ";" + doc.Parent.Id.ToString();
                }
            }
            else
            {
                // ParentId 0 marks a root, which the delete's parent lookup by ParentId also
                // relies on.
                doc.ParentId = 0;
                doc.Parent = null;
                doc.Parents = null;
            }

            // Categories saved here are always user categories and never system ones, which keeps
            // them visible to the user-filtered tree queries.
            doc.IsSystem = false;  //不是系统级分类
            
            SysActionResult ret = new SysActionResult();
            ret.Result = true;        //标明返回客户端，并返回客户端表单类型的数据和操作的相关信息

            //获取登录人信息
            User loginUser= MELVABEXSessionManager.Identity().Current;
            // Ownership goes to the session user; both document tree loaders filter on
            // LoginUser.Id.
            doc.LoginUser=loginUser;

            // the writes below commit through the repository
            {
                //进行保存操作
                tran.Repository.Save(doc);		//保存主表信息
                // The version key is the DocCategory table name plus the id string, the same pair
                // the delete's sync query checks.
                tran.Repository.UpdateVersion("DocCategory", doc.Id.ToString());		//升级版本状态记录

                //提交事物
                tran.SubmitChange();
            }


            //设置返回结果
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Data")
                {
                    args.Handled = true;
                    JObject o = new JObject();
                    o.Add("id", doc.Id);
                    o.Add("name", doc.Name);
                    // As in the knowledge save, parentId is sent as an empty string regardless of
                    // the saved parent.
                    o.Add("parentId","");
                    args.JObject.Merge(o);
                }

            };


            ret.Data = new { Data = doc.Id };
            return ret;

        }
        /// <summary>
        /// 删除当前文档分类点击事件
        /// </summary>
        /// <param name="form"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult onDocCategoryDel2(FormCollection form, IList<HttpPostedFileBase> files)
        {
            // Every outcome, including exceptions, comes back as this single SysActionResult.
            SysActionResult ret = new SysActionResult();

            try
            {
                ret.Result = true;

                long lastVersion = 0;
                string sql = null;




                // A missing id falls back to 0.
                long id = (long)Toolkit.GetParameter(form, "id", (int)0);
                IRepository dbSession = MELVABEXAppContext.GetQueryFactory().NRepository;
                DocCategory doc = (DocCategory)dbSession.FindById(typeof(DocCategory), id);





                DocCategory parentDoc = null;
                if (doc != null)
                {
                    // The parent is looked up through the ParentId property read by
                    // Toolkit.GetParameter, with 0 passed as the default.
                    parentDoc = (DocCategory)dbSession.FindById(typeof(DocCategory), Toolkit.GetParameter(doc, "ParentId", (long)0));
                }

                var data = new Dictionary<string, object>();
                // Data is filled before the version check, so a refused delete still returns the
                // id and parentId.
                ret.Data = data;
                data.Add("id", id);

                // The parent's id goes to the client so that it can refresh that node, with 0 as
                // the default.
                data.Add("parentId", Toolkit.GetParameter(parentDoc, "id", (int)0));

                // The client's last known sync version; it defaults to 0, which puts every version
                // row up to the current one in range.
                lastVersion = Toolkit.GetParameter(form, "version", (long)0);

                long curVersion;
                if ((curVersion = dbSession.GetMELVABEXSyncVersion()) > lastVersion)
                {
                    // Beyond the version range and the id, a row counts only when no DocCategory
                    // with that ID still exists.
                    sql = string.Format(@"select CBCRMSYNCVERSION.ONDATA from CBCRMSYNCVERSION where CBCRMSYNCVERSION.VERSION > {0} and 
 						    CBCRMSYNCVERSION.ONDATA = '{1}' and CBCRMSYNCVERSION.TABLENAME = 'DocCategory' and
CBCRMSYNCVERSION.VERSION <= {2} and not exists (select 1 from DocCategory where DocCategory.ID = CBCRMSYNCVERSION.ONDATA)", lastVersion, doc.Id, curVersion);
                    System.Data.DataTable dataSource = dbSession.Find(sql).Tables[0];

                    // A match refuses the delete with a message and returns before any version row
                    // or delete is written.
                    if (dataSource.Rows.Count > 0)
                    {
                        ret.Result = false;

                        ret.Message = "当前文档分类已发生改变";
                        return ret;
                    }

                }
                // The version row is recorded on the same session before the entity is deleted,
                // using the id read from the entity as a string.
                dbSession.UpdateVersion("DocCategory", Toolkit.GetParameter(doc, "id", ""));
                dbSession.Delete(doc);

                return ret;
            }
            catch (Exception ex)
            {
                // Any exception is logged under this controller's logger, and its message goes to
                // the client with Result set to false.
                global::Common.Logging.LogManager.GetLogger(typeof(KnowledgeController)).Error(ex.Message, ex);
                ret.Result = false;
                ret.Message = ex.Message;
                return ret;
            }
        }


        #endregion

        #region 常用分类内文件操作
        ///填充文档分类
        [HttpPost]
        public ActionResult LoadDocSelectTree()
        {
            SysActionResult ret = new SysActionResult();
            // The filter is the same as in LoadKnowledgeCatalogNodeTree: the session user's
            // categories with IsSystem false.
            IList<DocCategory> lstDocCategory = MELVABEXAppContext.GetQueryFactory().NRepository.Find<DocCategory>("from DocCategory where  LoginUser.Id=:id and IsSystem =false ", new Dictionary<string, object> { { "id", MELVABEXSessionManager.Identity().Current.Id } }).ToList();

            //按Sort排序 
            lstDocCategory = (from sort in lstDocCategory orderby sort.Sort ascending select sort).ToList<DocCategory>();

          
            ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName == "Rows")
                    {
                        args.Handled = true;
                        var rows = new JArray();
                        args.JObject.Add("Rows", rows);
                        JObject o;
                        foreach (DocCategory item in lstDocCategory)
                        {
                            o = new JObject();
                            o.Add("id", item.Id);
                            o.Add("name", item.Name);
                            
                            if (item.Parent != null)
                            {
                                // As in the node tree, the parent is written from the stored
                                // ParentId, and roots get an empty string.
                                o.Add("parentId", item.ParentId);
                            }
                            else
                            {
                                o.Add("parentId", "");
                            }
                             o.Add("system", item.IsSystem);
                            
                            rows.Add(o);
                        }

                    }
                };

           // The Rows member triggers the handler above, which writes the flat row list that the
           // selection tree reads.
           ret.Data = new { Rows = lstDocCategory };
           return ret;
        }
        #endregion 常用分类内文件操作

        #endregion

    }
}
