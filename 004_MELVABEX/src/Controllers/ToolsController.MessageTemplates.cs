/*
 * Serves the admin tool actions for message template categories, message templates, announcements,
 * organization notifications and database backup records. Nearly every action builds a
 * SysActionResult, attaches handlers to it, and passes it with an entity name to
 * request.QueryString, request.Update or request.Delete. OnParseProp reshapes related-entity
 * properties, OnParseEntity adds extra fields, OnEntityFail swaps error messages, and
 * OnEntitySuccess does follow-up repository writes. The category reordering actions share GetCate,
 * which loads categories through an optional Sort condition, and then write Sort or Parent values
 * back. The backup actions look up the newest Backup row by Id, clear its .bak file or run a
 * configured reset command against it, and save new Backup rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.IO;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System.Data;
using System.Data.OleDb;
using MELVABEX.Models;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 系统工具管理控制器
    /// </summary>
    public partial class ToolsController:BaseController
    {
        #region 消息模板分类

        /// <summary>
        /// 消息分类列表
        /// </summary>
        public void MessageTmplCategory()
        {
            // The handlers are attached before the request call at the end of the method, so that
            // call works with a fully wired result object.
            SysActionResult ret = new SysActionResult();
            ret.OnParseProp += (o1,e1)=>{
                var val = e1.Entity as MessageTmplCategory;
                if (e1.PropName == "UserName")
                {
                    // Related users and parents are reduced to plain strings. A missing entity or
                    // a missing relation gives "" rather than null, so each row always carries
                    // these keys.
                    e1.Val = val != null ? (val.User != null ? val.User.UserName : "" ): "";
                    e1.Handled = true;
                }
                else if (e1.PropName == "FullName")
                {
                    e1.Val = val != null ? (val.User != null ? val.User.FullName : "") : "";
                    e1.Handled = true;
                }
                else if (e1.PropName == "Parent")
                {
                    e1.Val = val != null ? (val.Parent != null ? val.Parent.Name : "") : "";
                    e1.Handled = true;
                }
            };
            // Runs once per serialized category and adds fields next to the entity's own
            // properties.
            ret.OnParseEntity += (o2, e2) =>
            {
                var val = e2.Entity as MessageTmplCategory;
                // Enabled is true for every row; nothing here ever sets it to false.
                e2.JObject.Add(new JProperty("Enabled", true));
                // Only the category with Id 1 gets canMoveToTop. Other rows lack the key entirely
                // rather than having it set to false.
                if (val != null && val.Id == 1)
                    e2.JObject.Add(new JProperty("canMoveToTop", true));

                // Each of the three codes is checked with AuthCheckBehavior.Return, and the result
                // is stored as a boolean flag. The codes do not depend on the row, so every row
                // gets the same three values for the current user.
                e2.JObject.Add(new JProperty("canAdd", curr.HasAuthorize(9904202, 0, AuthCheckBehavior.Return)));
                e2.JObject.Add(new JProperty("canDelete", curr.HasAuthorize(9904204, 0, AuthCheckBehavior.Return)));
                e2.JObject.Add(new JProperty("canEdit", curr.HasAuthorize(9904203, 0, AuthCheckBehavior.Return)));

                // ParentId is written as text, and a category without a parent gets "".
                if (e2.PropName.Equals("Parent"))
                {
                    e2.JObject.Add(new JProperty("ParentId", val != null && val.Parent != null ? val.Parent.Id.ToString() : ""));
                }
            };
            request.QueryString("MessageTmplCategory", null, ret);
        }

        /// <summary>
        /// 新增消息分类
        /// </summary>
        public void MessageTmplCategoryAdd()
        {
            // The key is kept in a local so the ParentId property name below is taken from one
            // place.
            string parentIdKey = "ParentId";
            SysActionResult ret = new SysActionResult();
            ret.OnParseProp += (o1,e1)=>{
                if (e1.PropName.Equals("Parent"))
                {
                    var val = e1.Entity as MessageTmplCategory;
                    var obj = new JObject();
                    // The reshaped Parent object mixes two entities: Id is the category's own id,
                    // while ParentId, Name and User come from its parent. User is the parent's
                    // owner id as text, or "" when that owner is absent.
                    obj.Add(new JProperty("Id", val != null ? val.Id : 0));
                    obj.Add(new JProperty(parentIdKey, val != null ? val.Parent.Id : 0));
                    obj.Add(new JProperty("Name", val != null ? val.Parent.Name : ""));
                    obj.Add(new JProperty("User", val != null && val.Parent.User != null ? val.Parent.User.Id.ToString() : ""));
                    e1.Val = obj;
                    e1.Handled = true;
                }
            };

            // Add and Edit both call request.Update with the same entity name. They differ only in
            // how this handler shapes Parent.
            request.Update("MessageTmplCategory", null, ret);

        }

        /// <summary>
        /// 编辑消息分类
        /// </summary>
        public void MessageTmplCategoryEdit()
        {
            string parentKey = "Parent";
            var ret = new SysActionResult();

            ret.OnParseProp += (o1, e1) =>
            {
                // Properties other than Parent are left untouched, because Handled stays unset for
                // them.
                if (!e1.PropName.Equals(parentKey))
                    return;
                var val = e1.Entity as MessageTmplCategory;
                var obj = new JObject();
                obj.Add(new JProperty("Id", val != null?val.Id:0));
                // Same shape as in MessageTmplCategoryAdd: the own Id comes first, then the
                // parent's id, name and owner id.
                obj.Add(new JProperty("ParentId", val != null ? val.Parent.Id : 0));
                obj.Add(new JProperty("Name", val != null ? val.Parent.Name : ""));
                obj.Add(new JProperty("User", val != null && val.Parent.User != null ? val.Parent.User.Id.ToString() : ""));
                e1.Val = obj;
                e1.Handled = true;
            };

            request.Update("MessageTmplCategory", null, ret);
        }

        /// <summary>
        /// 删除消息分类
        /// </summary>
        public void MessageTmplCategoryDelete()
        {
            var ret= new SysActionResult();
            ret.OnParseProp += (o1, e1) =>
            {
                if (e1.PropName.Equals("Parent"))
                {
                    // Unlike the other handlers, this one casts the property value itself rather
                    // than the owning entity, and it never sets Handled. A Parent value that is
                    // not a category becomes "".
                    var val = e1.Val as MessageTmplCategory;
                    e1.Val =val!=null?val.Name:"";
                }
                return;
            };
            request.Delete("MessageTmplCategory", null, ret);
        }

        /// <summary>
        /// 上调分类位置
        /// </summary>
        public void MessageTmplCategoryUp()
        {
            var ret = new SysActionResult();

            // The factory is captured up front so the success handler can keep using its
            // repository after the update.
            var factory = EntityFactory;

            ret.OnParseProp += (o1,e1)=>{
                var val = e1.Entity as MessageTmplCategory;
                if (e1.PropName.Equals("Parent"))
                {
                    var obj = new JObject();
                    obj.Add(new JProperty("Name", val != null ? val.Parent.Name : ""));
                    e1.Val = obj;
                    e1.Handled = true;
                }
            };

            // Any failure whose message contains "parent", in any letter case, is replaced by the
            // localized MessageTmplCategoryNoParent text. Handled is set for every failure,
            // including those whose message is left unchanged.
            ret.OnEntityFail += (sender, args) =>
            {
                if (args.Error.Message.ToLower().Contains("parent"))
                {
                    args.Error = new SysError(ResourceHelper.GetValue("MessageTmplCategoryNoParent"));
                }
                args.Handled = true;
            };

            // Only acts when the submitted category has a parent. It reloads the stored row by Id,
            // and if that row has no parent or a different one, it copies the submitted parent
            // onto the stored row and saves it. Example: submitted parent 5 with stored parent 3
            // leads to a save with parent 5. Submitted parent 5 with stored parent 5 leads to no
            // write.
            ret.OnEntitySuccess += (sender,args)=>{
                /* 一级分类的排序不受影响 ，下级分类变为1级分类之后，插入区间位置不受影响 */
                if (((MessageTmplCategory)args.Entity).Parent != null)
                {
                    /*同级排序*/
                    var standard =
                        (MessageTmplCategory)
                            factory.Repository.QueryOne<MessageTmplCategory>(((MessageTmplCategory)args.Entity).Id);

                    if (standard.Parent == null || ((MessageTmplCategory)args.Entity).Parent.Id != standard.Parent.Id)
                    {    /*非同级排序，目标级排序*/
                        standard.Parent = ((MessageTmplCategory)args.Entity).Parent;
                        factory.Repository.Update(standard);

                    }
                }

            };

            request.Update("MessageTmplCategory", null, ret);
            
        }

        /// <summary>
        /// 将分类置顶
        /// </summary>
        public void MessageTmplCategoryToTop()
        {
            SysActionResult ret = new SysActionResult();
            var factory = EntityFactory;

            // The list and categoryId are locals captured by the success handler, which sets them
            // during the update.
            IList<MessageTmplCategory> list = null;

            System.Nullable<long> categoryId=new System.Nullable<long>();
            
            /*请求参数处理*/
            ret.OnParseProp += (o1, e1) =>
            {
                var val = e1.Entity as MessageTmplCategory;

                if (e1.PropName == "Parent")
                {
                    e1.Val = val != null ? (val.Parent!=null?val.Parent.Name:"") : "";
                    e1.Handled = true;
                }
            };

            // move skips a category that is the given root itself or that has no parent. Any other
            // category is reassigned to the root and saved.
            Action<MessageTmplCategory, MessageTmplCategory> move=new Action<MessageTmplCategory, MessageTmplCategory>(
                (m,rootcategory) =>
                {
                    /*如果是目标分类本身，或者顶级分类*/
                    if (((MessageTmplCategory)m).Id == ((MessageTmplCategory)rootcategory).Id || 
                        ((MessageTmplCategory)m).Parent == null)
                    {
                        return;
                    }

                    ((MessageTmplCategory)m).Parent = rootcategory;
                    factory.Repository.Update(m);
                });

            ret.OnEntitySuccess += (o1,e1)=>{
                // An Id below 1 means no stored row to move, so it is reported as
                // NoEntityException.
                if (((MessageTmplCategory)e1.Entity).Id < 1)
                {
                    throw new NoEntityException();
                }

        
                // This local named curr hides the controller's curr member inside the handler.
                var curr = (MessageTmplCategory)
                            factory.Repository.QueryOne<MessageTmplCategory>(((MessageTmplCategory)e1.Entity).Id);

                if (curr.Parent != null)
                {
                    // categoryId is passed by ref to ParseArgs together with the parent's id, or
                    // with null for a root category. The move call passes curr and its own current
                    // parent, so curr is saved with the parent it already has.
                    ParseArgs(false, true, ref  categoryId, curr.Parent.Id);
                    move((MessageTmplCategory)curr, (MessageTmplCategory)curr.Parent);
                }
                else
                {
                    ParseArgs(false, true, ref categoryId, null);
                }

                // parent stays null when ParseArgs leaves categoryId without a value. In that case
                // only root categories are renumbered below.
                MessageTmplCategory parent = categoryId.HasValue ? (MessageTmplCategory)factory.Repository.QueryOne<MessageTmplCategory>(categoryId.Value) : null;

                /*移动对象*/
                list = GetCate(curr, null);
                var current = list.FirstOrDefault(m => m.Id == curr.Id);
                if (current != null)
                {
                    list.Remove(current);
                }
                list.Insert(0,((MessageTmplCategory)curr));

                // Every listed category gets an entry in ahash. Siblings under the resolved parent
                // are renumbered from 1 in list order, with the moved category first, and all
                // others map to null. The dictionary is then bulk-updated on Sort only. Example:
                // if the list came back as A, B, curr under one parent, the new values are curr 1,
                // A 2, B 3. A repeated Id would make Add throw.
                IDictionary<long, MessageTmplCategory> ahash = new Dictionary<long, MessageTmplCategory>();

                int i = 1;

                foreach (var ao in list)
                {
                    // Two rows are siblings when both have no parent and no parent was resolved,
                    // or when both have parents with the same Id.
                    if (parent == null&&((MessageTmplCategory)ao).Parent == null ||(
                         parent != null && ((MessageTmplCategory)ao).Parent != null && parent.Id == ((MessageTmplCategory)ao).Parent.Id))
                    {
                        ao.Sort = i;
                        ahash.Add(((MessageTmplCategory)ao).Id, ao);
                        i++;
                   }else{
                        ahash.Add(((MessageTmplCategory)ao).Id, null);
                   }
                }
                /*批量更新排序*/
                factory.Repository.BulkUpdate(ahash, new string[] { "Sort" });
            };
            
            request.Update("MessageTmplCategory", null, ret);
        }

        /// <summary>
        /// 跨级别分类，
        /// </summary>
        public void MessageTmplCategoryRelation()
        {
            SysActionResult ret = new SysActionResult();
            var factory = EntityFactory;
            // Parent is reduced to an object holding only the parent's Name.
            ret.OnParseProp += (o1,e1)=>{
                var val = e1.Entity as MessageTmplCategory;

                if (e1.PropName.Equals("Parent"))
                {
                    var obj = new JObject();
                    obj.Add(new JProperty("Name", val != null ? val.Parent.Name : ""));
                    e1.Val = obj;
                    e1.Handled = true;
                }
            };

            /*如果修改为目标同级,或不能进行区间查询，处理此分类以及对内的所有子分类*/
            /*目标分类赋值为null,同级查询，对所有回复排序(最外层)*/

            ret.OnEntitySuccess += (o1, e1) =>
            {
                // target is the submitted entity and carries the requested new Parent. currEntity
                // is the stored row with the same Id.
                var target = e1.Entity as MessageTmplCategory;

                var currEntity =
                    (MessageTmplCategory) factory.Repository.QueryOne<MessageTmplCategory>(target.Id);

                if (target.Parent != null)
                {
                    // Walks from target up its Parent chain while the node's Level exceeds the
                    // stored level. It stops at the first node at or below that level. intoTarget
                    // turns false only when the node at exactly that level is currEntity itself.
                    // Example: stored Level 2 with Id 7, and a chain at Levels 4, 3, 2 where the
                    // Level 2 node is Id 7, gives false. If that node were Id 9, or no node sat at
                    // Level 2, the result would be true.
                    var limitLevel = currEntity.Level;
                    /*判断是否目标分类的内部*/
                    bool intoTarget=true;
                    MessageTmplCategory newTarget= target;
                    do
                    {
                        /*子分类自顶向下一级一级取值*/
                        if (newTarget.Level > limitLevel)
                        {
                            newTarget = newTarget.Parent;
                        }
                        else if(newTarget.Level == limitLevel)
                        {
                            if (newTarget.Id == currEntity.Id)
                            {
                                intoTarget = false;
                            }
                            break;
                        }
                        else
                        {
                            break;
                        }

                    } while (true);

                    if (intoTarget)
                    {   
                        /*处理此分类以及对内的所有子分类*/
                        /*目标分类赋值为null,同级查询，对所有回复排序(最外层)*/
                        long? categoryId;
                        // ParseArgs fills categoryId, and GetCate loads the categories from that
                        // Sort value on. All of their ids are then removed with one HQL delete
                        // that binds the id list to the catearg parameter.
                        ParseArgs(true, true, out categoryId);
                        var categorys = GetCate(currEntity, categoryId);
                        var ids = new List<long>();
                        foreach (var o in categorys)
                        {
                            ids.Add(o.Id);
                        }
                        /*所有删除，在全部添加*/

                        factory.Repository.Update("Delete " + typeof(MessageTmplCategory).FullName + " Where Id In (:catearg)", "catearg", ids);
                        // The id list is emptied so it can be reused for the next set of
                        // categories.
                        ids.Clear();

                        /*新增=>目标分类赋值为null,*/
                        categoryId = null;
                        // categoryId is reset to null before being passed by ref again. Every
                        // loaded category except the target has its id collected.
                        ParseArgs(true, true,ref categoryId);
                        /*同级查询，处理的分类集合*/
                        categorys = GetCate(currEntity, categoryId);
                        /*目标分类赋值为 target，区间查询，重新排序的对象，目标分类之内，机会出现，可以直接根据排序上移*/
                        foreach (var mo in categorys)
                        {
                            if (mo.Id != target.Id)
                            {
                                ids.Add(mo.Id);
                            }
                        }

                        /*特殊处理1=>目标分类赋值为null,区间eq 0，使用最外层序列比对创建,*/
                        categoryId = 0;
                        // categoryId starts at 0 and is passed by ref with the target parent's id.
                        // Each loaded row is then written back on the Id, Name, Level and Parent
                        // columns.
                        ParseArgs(false, true, ref categoryId,target.Parent.Id);

                        var list = GetCate(currEntity, categoryId);

                        foreach (var o in list)
                        {
                            factory.Repository.Update(new[] { o }, new string[] { "Id", "Name", "Level", "Parent" });
                        }

                        /*目标分类赋值为 target ，由外向内追加id*/
                        var parent = (MessageTmplCategory)factory.Repository.QueryOne<MessageTmplCategory>(target.Id);

                        // Climbs from the stored target through each Parent until it reaches a
                        // category with no parent. Each ancestor whose Id appears in the list is
                        // added to ids once.
                        while (parent!=null)
                        {
                            var parentId = parent.Id;

                            foreach (var o in list)
                            {
                                if (o.Id.Equals(parentId))
                                {
                                    ids.Add(o.Id);
                                    break;
                                }
                            }
                            parent = parent.Parent;

                        }
                        // The list is not used after this point.
                        list.Clear();
                        list = null;

                        // Each update uses a fresh MessageTmplCategory that carries only the
                        // collected Id and target as its Parent.
                        foreach (var i in ids)
                        {
                            factory.Repository.Update(new[] { new MessageTmplCategory() { Id = i, Parent = target } }, new string[] { "Id", "Name", "Level", "Parent" });
                        }
                    }
                    else
                    {
                        /*目标分类赋值为null,同级查询，与最内层目标做排序对比(最外层)*/
                        MessageTmplCategory parent = currEntity.Parent;
                        /*独立更新*/

                        var categorys = new List<MessageTmplCategory>();
                        // Climbs from newTarget one parent at a time and stops at currEntity's
                        // original parent. On each step it records currEntity and moves currEntity
                        // up a level. The loop also ends when a category with no parent is
                        // reached, and it then leaves newTarget null.
                        while ((newTarget = NextParent(newTarget)) != null)
                        {
                            if (parent.Id.Equals(newTarget.Id))
                            {
                                break;
                            }
                            categorys.Add(currEntity);
                            currEntity = currEntity.Parent;
                        }
                        /*变更对象当前排序*/
                        factory.Repository.Update(new[]{currEntity},new string[] {"Sort"});

                        // When the target sorts earlier, its Sort grows by the number of collected
                        // categories, and each collected category other than target shifts by its
                        // index plus one. Example: three collected, all with Sort 4, and target
                        // Sort 2 give target 5 and the others 5, 6, 7.
                        if (newTarget.Sort < currEntity.Sort)
                        {
                            /*目标排序 <= 当前.Sort <= categorys.length*/
                            newTarget.Sort = newTarget.Sort + categorys.Count;

                            for (var i = 0; i < categorys.Count; i++)
                            {
                                if (!categorys[i].Id.Equals(target.Id))
                                {
                                    categorys[i].Sort = categorys[i].Sort + i + 1;
                                }
                            }
                        }
                        /*目标>当前=> (currEntity.Sort - categorys.Count -1)<新目标<= 同级分类*/
                        else
                        {
                            /*更新[目标(主)=>当前(主.父)]之间的所有对象,目标分类不变动，省区更新*/
                            for (var i = 0; i < categorys.Count; i++)
                            {
                                // Otherwise each collected category other than newTarget moves
                                // down by its index plus one. Example: two collected with Sort 10
                                // become 9 and 8.
                                if (!categorys[i].Id.Equals(newTarget.Id))
                                {
                                    categorys[i].Sort = categorys[i].Sort - i- 1;
                                }
                            }
                        }

                        // Only the collected categories are saved here, and only on Sort.
                        factory.Repository.Update(categorys, new string[] { "Sort" });
                    }
                }
                else/*根目录*/
                {
                    /*目标分区为null,区间eq 0*/
                    long? regionId;
                    // The root case: ParseArgs sets regionId, and GetCate loads from that Sort
                    // value on. A null regionId means no Sort condition.
                    ParseArgs(false, false, out regionId);
                    /*与当前目标(currEntity.Parent.Id@regionId)分类之间的所有分类 修改排序 +1 > regionId 区间*/

                    /*移出分类当前排序之后，同级分类的区间处理*/
                    var list = GetCate(currEntity, regionId);

                    // Each row is saved with its Sort lowered by 1, in list order, up to and
                    // including the current category. If that category is not in the list, every
                    // row is lowered. Example: regionId 3 and rows with Sort 3, 4, 5, the last
                    // being current, give 2, 3, 4, and the current row is then set to 4. Casting a
                    // null regionId plus 1 to int throws InvalidOperationException.
                    foreach (var mtc in list)
                    {
                        /*后变动*/
                        factory.Repository.Update(new[]{new MessageTmplCategory(){ Id =mtc.Id, Sort = mtc.Sort - 1}}, new string[] { "Sort" });
                        if (mtc.Id.Equals(currEntity.Id))
                        {
                            break;
                        }
                    }
                    /*调整分类当前排序*/
                    factory.Repository.Update(new[]{new MessageTmplCategory(){ Id =currEntity.Id, Sort = (int)(regionId +1)}}, new string[] { "Sort" });

                }

            };

            request.Update("MessageTmplCategory",null,ret); 
        }

        /// <summary>
        /// 下一级分类
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        private MessageTmplCategory NextParent( MessageTmplCategory category)
        {
            // Returns null for a top-level category, which is what ends the upward walks that call
            // it.
            return category.Parent;
        }

        /// <summary>
        /// 查询某分类的子孙集合
        /// </summary>
        /// <param name="category">该分类</param>
        /// <param name="sortBgin"></param>
        /// <param name="sortEnd"></param>
        /// <returns></returns>
        private IList<MessageTmplCategory> GetCate(MessageTmplCategory category, long? sortBgin, long? sortEnd = null)
        {
            // The category argument is not used in the query. Every MessageTmplCategory row
            // matching "where 1=1" is loaded. A non-null sortBgin adds an EqGt condition on Sort.
            // A non-null sortEnd builds an EqGt condition on Sort as well, which is passed as the
            // following argument.
            var factory = EntityFactory;

            IList<MessageTmplCategory> list= factory.Repository.
                        Query<MessageTmplCategory>(typeof(MessageTmplCategory), null, "where 1=1",
                        sortBgin.HasValue ? new List<CustomQuery.Condition>(new[] { CustomQuery.Condition.Where("Sort").EqGt(sortBgin.Value) }) : null,
                        sortEnd.HasValue ? new List<CustomQuery.Condition>(new[] { CustomQuery.Condition.Where("Sort").EqGt(sortEnd.Value) }) : null);
            return list;
        }

        

        #endregion

        #region  消息模板
       
        /// <summary>
        /// 查询分类消息模板模型列表
        /// </summary>
        public void MessageTmpl()
        {
            // No handlers are attached, so templates are listed with their default property
            // values.
            var ret = new SysActionResult();

            request.QueryString("MessageTmpl", null, ret);            
        }

        /// <summary>
        /// 新增消息模板
        /// </summary>
        public void MessageTmplAdd()
        {
            //请求处理
            var ret = new SysActionResult();
            ret.OnParseProp += (o1, e1) =>
            {
                // Category is sent as the category's name alone.
                var va = e1.Entity as MessageTmpl;
                if (e1.PropName == "Category")
                {
                    e1.Val = va != null ? va.Category.Name : "";
                    e1.Handled = true;
                }
            };

            //异常处理
            ret.OnEntityFail += (o1, e1) =>
            {
                // Only the exact message "Param Category is require" is swapped for
                // NoEntityException. Other errors pass on unchanged, and Handled is never set
                // here.
                if (e1.Error.Message=="Param Category is require")
                {
                    e1.Error = new NoEntityException();
                }
            };

            request.Update("MessageTmpl", null, ret);
        }

        /// <summary>
        /// 编辑消息模板
        /// </summary>
        public void MessageTmplEdit()
        {
            //请求处理
            var ret = new SysActionResult();
            ret.OnParseProp += (o1, e1) =>
            {
                var va = e1.Entity as MessageTmpl;
                if (e1.PropName == "Category")
                {
                    var obj = new JObject();
                    // Id is the template's own id, while CategoryId and Name come from its
                    // category.
                    obj.Add(new JProperty("Id", va != null ? va.Id : 0));
                    obj.Add(new JProperty("CategoryId",va!=null?va.Category.Id:0));
                    obj.Add(new JProperty("Name", va != null ? va.Category.Name : ""));

                    e1.Val = obj;
                    e1.Handled = true;
                }
            };

            //异常处理
            ret.OnEntityFail += (sender, args) =>
            {
                if (args.Error.Message == "Param Category is require")
                {
                    args.Error = new NoEntityException();
                }
            };

            request.Update("MessageTmpl", null, ret);
        }

        /// <summary>
        /// 删除消息模板
        /// </summary>
        public void MessageTmplDelete()
        {
            // Deletion passes no result object, so no handlers apply.
            request.Delete("MessageTmpl",null );
        }
        
        #endregion

        #region  全局通知子页面

        /// <summary>
        /// 列表
        /// </summary>
        public void Announcement()
        {
            // The announcement actions use empty result objects and rely on default handling
            // throughout.
            request.QueryString("Announcement", null, new SysActionResult());
        }
        /// <summary>
        /// 新增
        /// </summary>
        public void AnnouncementAdd()
        {
            request.Update("Announcement", null, new SysActionResult());
        }
        /// <summary>
        /// 编辑
        /// </summary>
        public void AnnouncementEdit()
        {
            request.Update("Announcement", null, new SysActionResult());
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void AnnouncementDelete()
        {
            request.Delete("Announcement", null);
        }

        /// <summary>
        /// 区域通知
        /// </summary>
        public void OrgNotify()
        {
            var ret = new SysActionResult();
            ret.OnParseProp += (o1, e1) =>
            {
                // The property value itself is cast to User. A User property that is not a User,
                // or is null, becomes "", and otherwise it becomes the user's FullName.
                var val = e1.Val as User;
                if (e1.PropName== "User")
                {
                    e1.Val = val!=null?val.FullName:"";
                    e1.Handled = true;
                }
            };

            request.QueryString("OrgNotify", null,ret);
        }
        /// <summary>
        /// 新增组织通知
        /// </summary>
        public void OrgNotifyAdd()
        {
            //转化请求字段,
            var ret = new SysActionResult();
            ret.OnParseProp += (o1,e1)=>{
                // An incoming User object with at least one key is reduced to its Id as text.
                // Example: {"Id": 12} gives "12". A null or empty object gives "".
                var val = e1.Val as JObject;
                if (e1.PropName== "User")
                {
                    e1.Val = ((val!=null&&val.Count>0)?val["Id"].ToString():"");
                    e1.Handled = true;
                }
            };

            request.Update("OrgNotify", null, ret);
        }
        /// <summary>
        /// 修改通知
        /// </summary>
        public void OrgNotifyEdit()
        {
            var ret = new SysActionResult();
            ret.OnParseProp += (o1, e1) =>
            {
                // Same conversion as in OrgNotifyAdd.
                var val = e1.Val as JObject;
                if (e1.PropName == "User")
                {
                    //传入对象时
                    e1.Val = ((val != null && val.Count > 0) ? val["Id"].ToString() : "");
                    e1.Handled = true;
                }
            };
            request.Update("OrgNotify", null, ret);
        }
        /// <summary>
        /// 删除组织通知
        /// </summary>
        public void OrgNotifyDelete()
        {
            // Deletes by entity type rather than by entity name, with no result object.
            request.Delete(new Type[] { typeof(OrgNotify) }, null);
        }
        #endregion

        #region  数据库备份
        /// <summary>
        /// 获取基线
        /// </summary>
        public void GetDbBaseLine()
        {
            //基线是第一个备份
            var factory = EntityFactory;

            // The baseline is the Backup row with the lowest Id. BaseLineTime is its Created
            // value. When no row exists, the request fails with a fixed message.
            var baseline = factory.Repository.QueryOne<Backup>("Select Top 1 * From Backup order by Id asc");
            if (baseline != null)
            {
                var o = new JObject();
                o.Add(new JProperty("BaseLineId", baseline.Id));
                o.Add(new JProperty("BaseLineTime", baseline.Created));
                response.Success(new SysActionResult
                {
                    Data = o
                });
            }
            else
            {
                response.Fail(new SysActionResult
                {
                    Message = "Query Baseline Error."
                });
            }
        }

        /// <summary>
        /// 创建统一数据库
        /// </summary>
        public void NewDb()
        {
            // Uses the newest Backup row by Id; when there is none, only a new row is saved.
            var factory = EntityFactory;
            //删除老数据库
            var bak= factory.Repository.QueryOne<Backup>("Select Top 1 * From Backup order by Id desc");

            #region 备份提交事件

            if (bak != null)
            {
                // Example: a newest backup with Id 42 gives BackupDBFilePath followed by "42.bak".
                var filename = BackupDBFilePath + bak.Id + ".bak";

                if (System.IO.File.Exists(filename))
                {
                    // The file is deleted on a separate thread while holding CacheSyncHelper.Sync.
                    // Any failed delete is swallowed and retried at once until the file no longer
                    // exists, and the lock is held for the whole time.
                    Thread delThread = new Thread(delegate()
                    {
                        lock (CacheSyncHelper.Sync)
                        {
                            while (System.IO.File.Exists(filename))
                            {
                                try
                                {
                                    System.IO.File.Delete(filename);
                                }
                                catch
                                {

                                }
                            }
                        }
                    });

                        // As a background thread it does not keep the process alive. The request
                        // goes on without waiting for the delete.
                        delThread.IsBackground = true;
                        delThread.Start();
                }
            }

            //备份当前数据
            bak = new Backup();
            // Created and Modified share one ISO timestamp string. Creator and modifier are both
            // the current user, and the Remark embeds the creator's Id. No response is sent from
            // this method.
            bak.Created = MELVABEXDateTime.Now.IsoString;
            bak.Creater = curr.Current;
            bak.Modifier = curr.Current;
            bak.Modified = bak.Created;
            bak.Name = MELVABEXDateTime.Now.ToString("UTC Unit");
            bak.Remark = "Create By User[" + bak.Creater.Id + "] From Intelligent BackUp System.";

            factory.NRepository.Save(bak);
            #endregion
        }

        /// <summary>
        /// 备份现有数据库
        /// </summary>
        public void BackupDb(){
            // Same steps as NewDb; only the format string used for the new row's Name differs.
            var factory = EntityFactory;
            //统一到备份数据库
            var bak = factory.Repository.QueryOne<Backup>("Select Top 1 * From Backup order by Id desc");

            #region 提交备份事件
          
            if (bak != null)
            {
                var filename = BackupDBFilePath + bak.Id + ".bak";

                if (System.IO.File.Exists(filename))
                {
                    var delThread = new Thread(delegate()
                    {
                        lock (CacheSyncHelper.Sync)
                        {
                            while (System.IO.File.Exists(filename))
                            {
                                try
                                {
                                    System.IO.File.Delete(filename);
                                }
                                catch
                                {

                                }
                            }
                        }
                    });
                    delThread.IsBackground = true;
                    delThread.Start();
                }                
            }

            //备份当前数据
            bak = new Backup();
            bak.Created = MELVABEXDateTime.Now.IsoString;
            bak.Creater = curr.Current;
            bak.Modifier = curr.Current;
            bak.Modified = bak.Created;
            bak.Name = MELVABEXDateTime.Now.ToString("Standard DataTime");
            bak.Remark = "Create By User[" + bak.Creater.Id + "] From Intelligent BackUp System.";

            factory.NRepository.Save(bak);
            #endregion
        }

        /// <summary>
        /// 重置数据库
        /// </summary>
        public void ResetDb(){
            // Nothing happens unless the newest backup's .bak file exists on disk.
            var factory = EntityFactory;
            //统一到备份数据库
            var bak = factory.Repository.QueryOne<Backup>("Select Top 1 * From Backup order by Id desc");

            if (bak != null)
            {
                var filename = BackupDBFilePath + bak.Id + ".bak";

                if (System.IO.File.Exists(filename))
                {
                    var config = System.Configuration.ConfigurationManager.AppSettings;

                    // Registers a CommonOperationHandle whose callback does nothing before the
                    // reset command runs.
                    ExceptionManager.Instance().RegisterHandle(
                        new CommonOperationHandle(
                            (entity) =>
                            {

                            }));

                    // ResetCommand is read from AppSettings, and its <BACPath> placeholder is
                    // replaced with the newest backup's file path before it is executed. A missing
                    // setting makes Replace throw NullReferenceException.
                    var hql = config["ResetCommand"].Replace("<BACPath>", "" + BackupDBFilePath + "" + bak.Id + ".bak");
                    factory.NRepository.Execute(hql);
                }
            }
        }

        #endregion
    }

}
