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
			SysActionResult ret = new SysActionResult();
            //知识分类前台以树型分类展现，故不做负载处理
            IList<KnowledgeCategory> lstKnowledgeCat = QueryFactory.Repository<KnowledgeCategory>().FindByHql<KnowledgeCategory>(@"from KnowledgeCategory ");
            //按Sort排序 
            lstKnowledgeCat = (from sort in lstKnowledgeCat orderby sort.Sort ascending select sort).ToList<KnowledgeCategory>();

			ret.OnParseProp += (sender, args) =>
				{
					if (args.PropName == "Rows")
					{
						args.HasParsed = true;
                        JObject o;
					    foreach (KnowledgeCategory item in lstKnowledgeCat)
					    {
                            o = new JObject();
                            o.Add("id", item.Id);
                            o.Add("name", item.Name);
                            
                            if (item.Parent != null)
                            {
                                o.Add("parentId", item.Parent.Id);
                            }
                            else
                            {
                                o.Add("parentId", "");
                            }
                            o.Add("system", false);
                        
					        ret.AddToRows(o);
					    }
					  
					}
				};

			return Json(m_ControllerResultHtmlHelper.Json(ret));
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
			QDF qdf = QueryFactory.Instance();
			//创建事物处理
			ITranRepository tran = qdf.TranRepository;

			//实例化模型对象
            KnowledgeCategory knowledge = default(KnowledgeCategory);
			if (!Toolkit.GetParameter(form, "id", null).Equals(""))
			{
                knowledge = qdf.Repository<KnowledgeCategory>().FindById<KnowledgeCategory>((int)Toolkit.GetParameter(form, "id", (int)0));
			}
			else
			{
                knowledge = new KnowledgeCategory();
			}

            knowledge.Name = form["name"];
            if (!form["parentId"].Equals(""))
            {
                knowledge.Parent = qdf.Repository<KnowledgeCategory>().FindById<KnowledgeCategory>((long)Toolkit.GetParameter(form, "parentId", (long)0));

                //知识分类的父分类
                if (knowledge.Parent.Parents == null)
                {
                    knowledge.Parents = knowledge.Parent.Id.ToString();
                }
                else
                {
                    knowledge.Parents = knowledge.Parent.Parents + ";" + knowledge.Parent.Id.ToString();
                }
            }
            else
            {
                knowledge.ParentId = 0;
                knowledge.Parent = null;
                 knowledge.Parents = null;
            }

			SysActionResult ret = new SysActionResult();
			ret.Kind = ExecuteActResultKind.SAVE_COMPLETED_RETURN;        //标明返回客户端，并返回客户端表单类型的数据和操作的相关信息

			//启动事物
			using (tran.BeginTran())
			{
				//进行保存操作
				tran.Repository.Save(knowledge);		//保存主表信息
				tran.Repository.UpdateVersion("KnowledgeCategory", knowledge.Id.ToString());		//升级版本状态记录

				//提交事物
				tran.SubmitChange();
			}


			//设置返回结果
			ret.OnParseProp += (sender, args) =>
				{
                    if (args.PropName == "Data")
                    {
                        args.HasParsed = true;
                        JObject o = new JObject();
                        o.Add("id", knowledge.Id);
                        o.Add("name", knowledge.Name);
                        o.Add("parentId","");
                        args.Sender.Data = o;
                    }
					    
				};


			return Json(m_ControllerResultHtmlHelper.Json(ret));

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
            long id = (long)Toolkit.GetParameter(form, "id", (int)0);//获取知识分类ID
            long parentId = 0;   //当前知识分类父类ＩＤ
             //实例化内容管理器
            QDF qdf = QueryFactory.Instance();
            KnowledgeCategory doc = qdf.Repository<KnowledgeCategory>().FindById<KnowledgeCategory>(id);
            if (doc != null)
            {
                if (doc.Parent != null)
                {
                    parentId = doc.Parent.Id;
                }
            }

            SysActionResult ret = new SysActionResult();
            ret.Kind = ExecuteActResultKind.DELETE_COMPLETED_RETURN;
            string sql = null;

            //客户端最新的一次版本号
            long lastClientVersion = Toolkit.GetParameter(form, Const.VersionParmName, (int)0);
            if ((ret.CurVersion = qdf.Repository.GetMELVABEXSyncVersion()) > lastClientVersion)
            {
                sql = string.Format(@"select cbcrmsv.ONDATA from CBCRMSYNCVERSION cbcrmsv where cbcrmsv.VERSION > {0} and 
										cbcrmsv.ONDATA = '{1}' and cbcrmsv.TABLENAME = 'KnowledgeCategory'  and
cbcrmsv.VERSION <= {2} ", lastClientVersion, doc.Id, ret.CurVersion);

                
                System.Data.DataTable dataSource = qdf.Repository.GetDataTableBySql(sql);

                if (dataSource.Rows.Count > 0)
                {
                    ret.AborError = true;
                    ret.AppendStatu("当前文档分类已发生变更。");
                    return Json(m_ControllerResultHtmlHelper.Json(ret));
                }
            }

             //启动事物
             using (qdf.TranRepository.BeginTran())
             {
                 qdf.Repository.UpdateVersion("KnowledgeCategory", doc.Id.ToString());
                 //进行删除操作
                 qdf.TranRepository.Repository.Delete(doc); //删除当前知识分类
                 qdf.TranRepository.SubmitChange();
             }
       

            //设置返回结果
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Data")
                {
                    args.HasParsed = true;
                    JObject o = new JObject();
                    o.Add("id", id);
                    o.Add("parentId",parentId);
                    args.Sender.Data = o;
                }

            };


            return Json(m_ControllerResultHtmlHelper.Json(ret));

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

			var list = factory.Query<KnowledgeCategory>().Where(c => !c.InRecycleBin).OrderByDescending(c => c.Sort).ToList();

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
            IList<DocCategory> lstDocCategory = QueryFactory.Repository<DocCategory>().FindByHql<DocCategory>("from DocCategory where IsSystem =false and LoginUser.Id=? ",MemberShip.Current.Id);
            //按Sort排序 
            lstDocCategory = (from sort in lstDocCategory orderby sort.Sort ascending select sort).ToList<DocCategory>();

           ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Rows")
                {
                    args.HasParsed = true;
                    JObject o;
                    foreach (DocCategory item in lstDocCategory)
                    {
                        o = new JObject();
                        o.Add("id", item.Id);
                        o.Add("name", item.Name);
                 
                        if (item.Parent != null)
                        {
                            o.Add("parentId", item.ParentId);
                        }
                        else
                        {
                            o.Add("parentId", "");
                        }
                        o.Add("system", item.IsSystem);

                        ret.AddToRows(o);
                    }

                }
            };

            return Json(m_ControllerResultHtmlHelper.Json(ret));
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
            QDF qdf = QueryFactory.Instance();
            //创建事物处理
            ITranRepository tran = qdf.TranRepository;

            //实例化模型对象
            DocCategory doc = default(DocCategory);
            if (!Toolkit.GetParameter(form, "id", null).Equals(""))
            {
                doc = qdf.Repository<DocCategory>().FindById<DocCategory>((int)Toolkit.GetParameter(form, "id", (int)0));
            }
            else
            {
                doc = new DocCategory();
            }

            doc.Name = form["name"];
            if (!form["parentId"].Equals(""))
            {
                doc.Parent = qdf.Repository<DocCategory>().FindById<DocCategory>((long)Toolkit.GetParameter(form, "parentId", (long)0));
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
                doc.ParentId = 0;
                doc.Parent = null;
                doc.Parents = null;
            }

            doc.IsSystem = false;  //不是系统级分类
            
            SysActionResult ret = new SysActionResult();
            ret.Kind = ExecuteActResultKind.SAVE_COMPLETED_RETURN;        //标明返回客户端，并返回客户端表单类型的数据和操作的相关信息

            //获取登录人信息
            User loginUser= MemberShip.Current as User;
            doc.LoginUser=loginUser;

            //启动事物
            using (tran.BeginTran())
            {
                //进行保存操作
                tran.Repository.Save(doc);		//保存主表信息
                tran.Repository.UpdateVersion("DocCategory", doc.Id.ToString());		//升级版本状态记录

                //提交事物
                tran.SubmitChange();
            }


            //设置返回结果
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Data")
                {
                    args.HasParsed = true;
                    JObject o = new JObject();
                    o.Add("id", doc.Id);
                    o.Add("name", doc.Name);
                    o.Add("parentId","");
                    args.Sender.Data = o;
                }

            };


            return Json(m_ControllerResultHtmlHelper.Json(ret));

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
            SysActionResult ret = new SysActionResult();

            try
            {
                ret.Kind = ExecuteActResultKind.DELETE_COMPLETED_RETURN;

                long lastVersion = 0;
                string sql = null;




                long id = (long)Toolkit.GetParameter(form, "id", (int)0);
                DocCategory doc = this.DBSession.FindEntityById<DocCategory>(id);





                DocCategory parentDoc = null;
                if (doc != null)
                {
                    parentDoc = this.DBSession.FindEntityById<DocCategory>(Toolkit.GetParameter(doc, "ParentId", (int)0));
                }

                ret.Data.Add("id", id);

                ret.Data.Add("parentId", Toolkit.GetParameter(parentDoc, "id", (int)0));

                lastVersion = Toolkit.GetParameter(form, Const.VersionParmName, (long)Const.DefaultInitSyncVersion);

                if ((ret.CurVersion = this.DBSession.CurrentVersion) > lastVersion)
                {
                    sql = string.Format(@"select CBCRMSYNCVERSION.ONDATA from CBCRMSYNCVERSION where CBCRMSYNCVERSION.VERSION > {0} and 
 						    CBCRMSYNCVERSION.ONDATA = '{1}' and CBCRMSYNCVERSION.TABLENAME = 'DocCategory' and
CBCRMSYNCVERSION.VERSION <= {2} and not exists (select 1 from DocCategory where DocCategory.ID = CBCRMSYNCVERSION.ONDATA)", lastVersion, doc.Id, ret.CurVersion);
                    System.Data.DataTable dataSource = QueryFromSql(sql);

                    if (dataSource.Rows.Count > 0)
                    {
                        ret.AborError = true;

                        ret.AppendStatu("当前文档分类已发生改变");
                        return WriteToClient(ret);
                    }

                }
                this.DBSession.UpdateVersion("DocCategory", Toolkit.GetParameter(doc, "id", Const.EmptyString));
                this.DBSession.Delete(doc);

                return WriteToClient(ret);
            }
            catch (Exception ex)
            {
                this.Log.Error(ex.Message, ex);
                ret.SetDataRelated(RelatedKind.PARENT_KIND);
                ret.AppendStatu(ex.Message);
                return WriteToClient(ret);
            }
        }


        #endregion

        #region 常用分类内文件操作
        ///填充文档分类
        [HttpPost]
        public ActionResult LoadDocSelectTree()
        {
            SysActionResult ret = new SysActionResult();
            IList<DocCategory> lstDocCategory = QueryFactory.Repository<DocCategory>().FindByHql<DocCategory>("from DocCategory where  LoginUser.Id=? and IsSystem =false ", MemberShip.Current.Id);

            //按Sort排序 
            lstDocCategory = (from sort in lstDocCategory orderby sort.Sort ascending select sort).ToList<DocCategory>();

          
            ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName == "Rows")
                    {
                        args.HasParsed = true;
                        JObject o;
                        foreach (DocCategory item in lstDocCategory)
                        {
                            o = new JObject();
                            o.Add("id", item.Id);
                            o.Add("name", item.Name);
                            
                            if (item.Parent != null)
                            {
                                o.Add("parentId", item.ParentId);
                            }
                            else
                            {
                                o.Add("parentId", "");
                            }
                             o.Add("system", item.IsSystem);
                            
                            ret.AddToRows(o);
                        }

                    }
                };

           return Json(m_ControllerResultHtmlHelper.Json(ret));
        }
        #endregion 常用分类内文件操作

        #endregion

    }
}
