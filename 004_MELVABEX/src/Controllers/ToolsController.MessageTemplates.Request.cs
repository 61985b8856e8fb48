using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The by-name entity requests ToolsController.MessageTemplates answers through: list, save (add or edit) and delete the
    /// entity its name gives, from the request's fields, each answered with the action's SysActionResult.
    /// </summary>
    public partial class ToolsController
    {
        private EntityRequest _request;
        private EntityResponse _response;
        private ICBCRMQueryFactory _entityFactory;

        /// <summary>The member of the request's session.</summary>
        private MemberShip curr
        {
            get { return MELVABEXSessionManager.Identity(); }
        }

        /// <summary>One query factory per request: the entity requests save through it and submit what its handlers queue.</summary>
        private ICBCRMQueryFactory EntityFactory
        {
            get { return _entityFactory ?? (_entityFactory = MELVABEXAppContext.GetQueryFactory()); }
        }

        private EntityRequest request
        {
            get { return _request ?? (_request = new EntityRequest(this)); }
        }

        private EntityResponse response
        {
            get { return _response ?? (_response = new EntityResponse(this)); }
        }

        /// <summary>The backup folder Settings' backup writes to.</summary>
        private static string BackupDBFilePath
        {
            get
            {
                MELVABEXDataBaseBackup.SetDatabaseBackupLocalPath();
                return MELVABEXDataBaseBackup.LocalBackupPath;
            }
        }

        /// <summary>
        /// The sort bound of a category move: none when the target is cleared (toNull), else the value given for a
        /// same-level move and 0 (the whole range) for a move across levels.
        /// </summary>
        private static void ParseArgs(bool toNull, bool sameLevel, ref long? arg, long? value = null)
        {
            arg = toNull ? null : (sameLevel ? value : 0);
        }

        private static void ParseArgs(bool toNull, bool sameLevel, out long? arg)
        {
            arg = toNull || sameLevel ? (long?)null : 0;
        }

        /// <summary>Writes a reply to the response.</summary>
        public class EntityResponse
        {
            private readonly ToolsController controller;

            public EntityResponse(ToolsController controller)
            {
                this.controller = controller;
            }

            public void Success(SysActionResult ret)
            {
                ret.Result = true;
                ret.ExecuteResult(controller.ControllerContext);
            }

            public void Fail(SysActionResult ret)
            {
                ret.Result = false;
                ret.ExecuteResult(controller.ControllerContext);
            }
        }

        public class EntityRequest
        {
            private readonly ToolsController controller;

            public EntityRequest(ToolsController controller)
            {
                this.controller = controller;
            }

            private NameValueCollection Fields
            {
                get
                {
                    var fields = new NameValueCollection(controller.Request.QueryString);
                    fields.Add(controller.Request.Unvalidated.Form);
                    return fields;
                }
            }

            private static Type EntityType(string entityName)
            {
                var type = typeof(User).Assembly.GetType(typeof(User).Namespace + "." + entityName);
                if (type == null) throw new SysError("Entity " + entityName + " is undefined");
                return type;
            }

            private static bool IsEntity(Type type)
            {
                return typeof(Basic<long>).IsAssignableFrom(type);
            }

            private static IEnumerable<PropertyInfo> Fieldable(Type type)
            {
                return type.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != "Id" && p.Name != "AddBy" && p.Name != "AddTime"
                    && (IsEntity(p.PropertyType) || TypeDescriptor.GetConverter(p.PropertyType).CanConvertFrom(typeof(string))));
            }

            /// <summary>The records of the entity meeting the query string's fields that name its properties (a record-valued one by id).</summary>
            public void QueryString(string entityName, Basic<long> entity, SysActionResult ret)
            {
                try
                {
                    var type = EntityType(entityName);
                    var rows = (System.Collections.IEnumerable)typeof(EntityRequest).GetMethod("Rows", BindingFlags.NonPublic | BindingFlags.Instance)
                        .MakeGenericMethod(type).Invoke(this, null);
                    var query = controller.Request.QueryString;
                    var list = rows.Cast<Basic<long>>().ToList();
                    foreach (var prop in Fieldable(type).Concat(new[] { type.GetProperty("Id") }))
                    {
                        var wanted = query[prop.Name];
                        if (wanted == null) continue;
                        list = list.Where(r =>
                        {
                            var value = prop.GetValue(r, null);
                            if (value is Basic<long>) value = ((Basic<long>)value).Id;
                            return string.Equals(Convert.ToString(value), wanted, StringComparison.OrdinalIgnoreCase);
                        }).ToList();
                    }
                    ret.Data = list;
                    ret.Result = true;
                }
                catch (Exception ex)
                {
                    Fail(ret, null, ex.InnerException ?? ex);
                }
                Reply(ret);
            }

            private List<T> Rows<T>()
            {
                return controller.EntityFactory.NRepository.Queryable<T>().ToList().OrderBy(r => ((Basic<long>)(object)r).Id).ToList();
            }

            /// <summary>
            /// Adds the entity (no Id posted) or edits the stored one: every posted field naming one of its properties is
            /// handed to the OnParseProp handlers and set; a record-valued field gives the record's id (or a JSON object
            /// with Id). A record that doesn't exist, or a missing one a new entity needs (it has no XId companion), fails
            /// with "Param X is require".
            /// </summary>
            public void Update(string entityName, Basic<long> entity, SysActionResult ret)
            {
                Basic<long> record = null;
                var repository = controller.EntityFactory.Repository;
                try
                {
                    var type = EntityType(entityName);
                    var fields = Fields;
                    long id;
                    var isNew = !long.TryParse(fields["Id"], out id) || id <= 0;
                    record = isNew ? (Basic<long>)Activator.CreateInstance(type) : (Basic<long>)repository.FindById(type, id);
                    if (record == null) throw new NoEntityException();
                    if (isNew) record.AddTime = DateTime.Now;
                    foreach (var prop in Fieldable(type))
                    {
                        var key = new[] { prop.Name, prop.Name + ".Id" }.FirstOrDefault(k => fields[k] != null);
                        if (key == null && !(isNew && IsEntity(prop.PropertyType) && type.GetProperty(prop.Name + "Id") == null)) continue;
                        object posted = key == null ? null : fields[key];
                        var text = posted as string;
                        var args = new ParsePropEventArgs(null, new JObject(), posted, prop.Name, prop);
                        if (text != null && text.TrimStart().StartsWith("{"))
                        {
                            // A field posted as a JSON object goes through the handlers, which reduce it to a value.
                            args.Val = JObject.Parse(text);
                            ret.ParseRequestProp(args);
                        }
                        var value = args.Val is JObject ? (string)((JObject)args.Val)["Id"] : Convert.ToString(args.Val);
                        if (IsEntity(prop.PropertyType))
                        {
                            long refId;
                            object referenced = long.TryParse(value, out refId) && refId > 0 ? controller.EntityFactory.NRepository.FindById(prop.PropertyType, refId) : null;
                            if (referenced == null && (!string.IsNullOrEmpty(value) || type.GetProperty(prop.Name + "Id") == null))
                                throw new SysError("Param " + prop.Name + " is require");
                            prop.SetValue(record, referenced, null);
                        }
                        else
                        {
                            prop.SetValue(record, string.IsNullOrEmpty(value) && prop.PropertyType != typeof(string) ? null : TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(value), null);
                        }
                    }
                    if (isNew) repository.Save(record); else repository.Update(record);
                    repository.SubmitChange();
                    ret.Data = record;
                    ret.Result = true;
                    ret.SetEntitySuccess(new EntityEventArgs { Entity = record });
                    repository.SubmitChange();
                }
                catch (Exception ex)
                {
                    Fail(ret, record, ex);
                }
                Reply(ret);
            }

            /// <summary>Deletes the record of the posted Id.</summary>
            public void Delete(string entityName, Basic<long> entity, SysActionResult ret = null)
            {
                ret = ret ?? new SysActionResult();
                try
                {
                    Remove(EntityType(entityName), ret);
                }
                catch (Exception ex)
                {
                    Fail(ret, null, ex);
                }
                Reply(ret);
            }

            /// <summary>Deletes the record of the posted Id of the first of the types that holds it.</summary>
            public void Delete(Type[] types, Basic<long> entity, SysActionResult ret = null)
            {
                ret = ret ?? new SysActionResult();
                try
                {
                    Remove(types, ret);
                }
                catch (Exception ex)
                {
                    Fail(ret, null, ex);
                }
                Reply(ret);
            }

            private void Remove(Type type, SysActionResult ret)
            {
                Remove(new[] { type }, ret);
            }

            private void Remove(Type[] types, SysActionResult ret)
            {
                long id;
                if (!long.TryParse(Fields["Id"], out id)) throw new NoEntityException();
                var repository = controller.EntityFactory.NRepository;
                var record = types.Select(t => repository.FindById(t, id)).FirstOrDefault(r => r != null);
                if (record == null) throw new NoEntityException();
                repository.Delete(record);
                ret.Data = record;
                ret.Result = true;
                ret.SetEntitySuccess(new EntityEventArgs { Entity = record });
            }

            /// <summary>Writes the reply; a property a handler took over (Handled) is written with the Val it left.</summary>
            private void Reply(SysActionResult ret)
            {
                ret.OnParseProp += (sender, e) =>
                {
                    if (e.Handled && e.JObject != null && e.JObject[e.PropName] == null && e.Val != null)
                        e.JObject[e.PropName] = e.Val as JToken ?? new JValue(e.Val);
                };
                ret.ExecuteResult(controller.ControllerContext);
            }

            private static void Fail(SysActionResult ret, object record, Exception error)
            {
                var args = new EntityEventArgs { Entity = record, Error = error };
                ret.SetEntityFail(args);
                ret.Result = false;
                ret.Message = args.Error.Message;
                ret.Data = null;
            }
        }
    }
}
