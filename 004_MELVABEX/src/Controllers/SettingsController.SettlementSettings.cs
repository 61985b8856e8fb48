/*
 * Serves JSON endpoints for the settings screens: a user's picture path, visible custom fields
 * grouped by module, selected columns of one Area row, system settings, settlement-cycle settings
 * and company information. Each action builds a SysActionResult from a service call or a raw SQL
 * query and passes it to ToJsonContentResult. Several actions attach an OnParseEntity handler that
 * adds extra keys to the entity's JObject. The save actions clear the repository session between
 * the lookup and Modify. DaySave keeps two rows for most cycle settings: one keyed by Cname and a
 * mirror row keyed by Attr1.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers {
    public partial class SettingsController : BaseController {

        /// <summary>
        /// 用戶头像
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult UpdateUserPic(long id) {
            // FindOne loads the record by id. The handler adds its Picture to the JSON object
            // built for the entity, and adds nothing when the entity is not an EmployeeArchive.
            SysActionResult ret = _presenter.FindOne(id);
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((obj, arg) => {
                EmployeeArchive model = arg.Entity as EmployeeArchive;
                if(model == null) {
                    return;
                }
                arg.JObject.Add("Picture", model.Picture);
            });
            // An empty or blank Picture falls back to user.jpg. When the stored file exists on
            // disk, the path switches from the T180. variant to the T66. one, so a/T180.jpg
            // becomes a/T66.jpg. If the file is missing, the stored path is kept unchanged.
            if(!String.IsNullOrWhiteSpace(ret.Record.Picture)) {
                if(System.IO.File.Exists(Server.MapPath(ret.Record.Picture))) {
                    ret.Record.Picture = ret.Record.Picture.Replace("T180.", "T66.");
                }
            } else {
                ret.Record.Picture = "user.jpg";
            }

            return ToJsonContentResult(ret);
        }

        /// <summary>
        /// 自定义字段
        /// </summary>
        /// <returns></returns>
        public JsonResult GetExFields() {
            // Success is true from the start, so the response reports success even if the query's
            // Data is not a list and ExResult is never set.
            SysActionResult ret = new SysActionResult {
                Success = true,
                Message = "system error!"
            };
            ExpandoFieldsQuery condition = new ExpandoFieldsQuery {
                IsView = true
            };
            // A page size of Int32.MaxValue with page 1 fetches every field marked IsView in a
            // single page.
            PagedQueryResult result = _ExpandoFieldsService.QueryByCondition(Int32.MaxValue, 1, condition);
            if(result.Data is List<ExpandoFields>) {
                var data = result.Data as List<ExpandoFields>;
                // The fields are grouped by Module, and id and Name both carry the module value.
                // Each group's data re-filters the full list by that module, so it lists only that
                // module's fields.
                ret.ExResult = data.GroupBy(p => p.Module).Select(p => new {
                    id = p.Key,
                    Name = p.FirstOrDefault().Module,
                    data = data.Where(n => n.Module == p.Key)
                }).ToList();
            }
            return ToJsonContentResult(ret);
        }

        /// <summary>
        /// Returns one Area row's flag columns or charge columns. isview picks which set is
        /// returned, and the id decides how many columns that set includes.
        /// </summary>
        public JsonResult AddViewFields(LayFormQuery condition) {
            var id = condition.id;
            // isview must be supplied, because reading Value of an empty nullable throws
            // InvalidOperationException.
            var flag = condition.isview.Value;
            string strsql = "";
            SysActionResult ret = new SysActionResult {
                Success = true
            };
            // Id 75 gets the wider column lists. Its flag set adds many more switches and exposes
            // MaturityGuage under the name IsOut. Its charge set adds two audit-time columns.
            if(id == 75) {
                if(flag == true) {
                    strsql = "select IsFuse,FirstMaturity,IsBinding,CenterPermissions,SevenAudit,CustomerType,SerialVersion,IsMergeLetter,PostalNumber,Remarks,IsNums,PostalNumberAttribute,IsShareInfo,IsIn,MaturityGuage as IsOut,ReturnRatio,IsRed,Calcummodt,IsCalculatePoints,SalesShow from Area where Id = @Id";

                    SqlParameter[] parameters = {
                        new SqlParameter("@Id", id)
                    };

                    ret = _PresenterSql.SqlQuery(strsql, parameters);
                } else {
                    strsql = "select ChargeType,ChargeCustomerType,Year,TransferMaturityHardAuditTime,HalfRefundHardAuditTime from Area where Id = @Id";

                    SqlParameter[] parameters = {
                        new SqlParameter("@Id", id)
                    };

                    ret = _PresenterSql.SqlQuery(strsql, parameters);
                }
            } else {
                // Any other id gets the short lists: IsFuse and IsUnite for the flag set, and
                // ChargeType, ChargeCustomerType and Year for the charge set. The id is always
                // passed as a SQL parameter.
                if(flag == true) {
                    strsql = "select IsFuse,IsUnite from Area where Id=@id";
                    if(id == 4) {
                        strsql = "select IsFuse,IsUnite from Area where Id=@id";
                    }
                    SqlParameter[] parameters =
                    {
                       new SqlParameter("@id",id)
                   };
                    ret = _PresenterSql.SqlQuery(strsql, parameters);
                } else {
                    strsql = "select ChargeType,ChargeCustomerType,Year from Area where Id=@id";
                    SqlParameter[] parameters =
                    {
                       new SqlParameter("@id",id)
                   };
                    ret = _PresenterSql.SqlQuery(strsql, parameters);
                }
            }
            return ToJsonContentResult(ret);
        }

        /// <summary>
        /// 相关设置
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSet() {
            // This initial result is replaced entirely by the result of SearchSysSetting.
            SysActionResult ret = new SysActionResult {
                Success = true,
                Message = "system error!"
            };
            ret = _SettingConfigsService.SearchSysSetting();
            return ToJsonContentResult(ret);
        }
        #region 结算周期时间设置
        /// <summary>
        /// Upserts one setting row keyed by Cname. Five of the six settlement, bonus and attendance
        /// names also update or create a mirror row. The returned result reflects only the main
        /// row's save, because the result of the mirror save is not read.
        /// </summary>
        public JsonResult DaySave(SettingConfigs sys, string isView) {
            SysActionResult ret = new SysActionResult {
                Success = false,
                Message = "保存失败"
            };
            SettingConfigs sysModal = null;
            if(sys.Cname == "SettlementTxt" || sys.Cname == "SettlementCycle" || sys.Cname == "BonusTxt" || sys.Cname == "BonusCycle" || sys.Cname == "AttendanceTxt" || sys.Cname == "AttendanceCycle") {
                SysActionResult retm = _SettingConfigsService.FindOneByCondition(e => e.Cname == sys.Cname);

                if(retm.Entity != null) {
                    // The session is cleared after the lookup and before Modify, so the loaded
                    // entity is no longer tracked when its changed Value is saved.
                    _SettingConfigsService.BaseRepository.CurrentSession.Clear();
                    sysModal = retm.Entity as SettingConfigs;
                    sysModal.Value = sys.Value;
                    ret = _SettingConfigsService.Modify(sysModal);
                    if(ret.Success) {
                        ret.Success = true;
                        ret.Message = "保存成功";
                    }
                } else {

                    // When no row with this Cname exists yet, the posted object itself is
                    // inserted.
                    ret = _SettingConfigsService.Add(sys);
                    if(ret.Success) {
                        ret.Success = true;
                        ret.Message = "保存成功";
                    }
                }
                // This runs after the main row is saved, so the stored Value keeps the posted
                // text. Convert.ToDateTime throws FormatException here on unparseable input, after
                // the save has already happened.
                if(sys.Cname == "SettlementTxt") {
                    sys.Value = Convert.ToDateTime(sys.Value).ToString("yyyy-MM-dd");
                }
                // SettlementTxt is not in this list, so it gets no mirror row.
                if(sys.Cname == "BonusTxt" || sys.Cname == "AttendanceTxt" || sys.Cname == "SettlementCycle" || sys.Cname == "BonusCycle" || sys.Cname == "AttendanceCycle") {

                    var wherelamb = PredicateBuilder.New<SettingConfigs>();
                    // The second row is looked up among IsView rows whose Attr1 holds the setting name.
                    wherelamb = wherelamb.And(e => e.IsView == true);

                    wherelamb = wherelamb.And(e => e.Attr1 == sys.Cname);

                    SysActionResult rett = _SettingConfigsService.FindOneByCondition(wherelamb);
                    if(rett.Entity != null) {
                        // The mirror row is reloaded by Id, and its Attr1 and Attr2 are
                        // overwritten with the setting name and value before it is saved.
                        var parm = _SettingConfigsService.GetById((rett.Entity as SettingConfigs).Id);
                        parm.Attr1 = sys.Cname;
                        parm.Attr2 = sys.Value;
                        _SettingConfigsService.Modify(parm);
                    } else {
                        // With no mirror yet, a new IsView row is created. Attr1 holds the setting
                        // name, Attr2 holds the value, and Cname takes the posted isView text.
                        SettingConfigs item = new SettingConfigs();
                        item.Attr1 = sys.Cname;
                        item.Attr2 = sys.Value;
                        item.Cname = isView;
                        item.IsView = true;
                        item.Name = "结算周期时间";
                        _SettingConfigsService.Add(item);
                    }
                }

            } else {
                // Every other Cname gets the same lookup, then Modify or Add, upsert with no
                // mirror row.
                ret = _SettingConfigsService.FindOneByCondition(e => e.Cname == sys.Cname);

                if(ret.Entity != null) {
                    _SettingConfigsService.BaseRepository.CurrentSession.Clear();
                    sysModal = ret.Entity as SettingConfigs;
                    sysModal.Value = sys.Value;
                    ret = _SettingConfigsService.Modify(sysModal);
                    if(ret.Success) {
                        ret.Success = true;
                        ret.Message = "保存成功";
                    }
                } else {
                    ret = _SettingConfigsService.Add(sys);
                    if(ret.Success) {
                        ret.Success = true;
                        ret.Message = "保存成功";
                    }
                }
            }
            return ToJsonContentResult(ret);
        }


        #endregion

        #region 公司信息
        /// <summary>
        /// 获取设置
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult GetInfo(long id) {

            // Loads the company record by id and adds the four display keys as empty strings, so
            // the response has the same keys that SaveInfo returns. The handler never reads the
            // entity it casts.
            SysActionResult retm = _CompanyInfoService.FindOne(id);

            retm.OnParseEntity += new EventHandler<ParseEntityEventArgs>((obj, arg) => {
                CompanyInfo model = arg.Entity as CompanyInfo;
                arg.JObject.Add("CountryDisplay", "");
                arg.JObject.Add("ProvinceDisplay", "");
                arg.JObject.Add("CityDisplay", "");
                arg.JObject.Add("AreaDisplay", "");
            });

            return ToJsonContentResult(retm);
        }

        public JsonResult SaveInfo(CompanyInfo sys) {
            // This initial result is replaced by the Add or Modify result in both branches.
            SysActionResult ret = new SysActionResult {
                Success = true,
                Message = "保存失败"
            };

            string CountryDisplay = "";
            string ProvinceDisplay = "";
            string CityDisplay = "";
            string AreaDisplay = "";


            // All Area rows are loaded once, and each non-null region id is matched to an Area Id
            // whose Data becomes the display text. A null id, or an id with no matching row,
            // leaves an empty string. For example, CityId 12 matching an Area whose Data is X
            // gives CityDisplay X.
            SysActionResult retm = _AreaService.SearchListByHql("from Area");
            if(retm.Extra is List<Area>) {
                var areaList = retm.Extra as List<Area>;
                if(sys.CountryId != null) {
                    var m = areaList.FirstOrDefault(a => a.Id == sys.CountryId.Value);
                    if(m != null) {
                        CountryDisplay = m.Data;
                    }
                }
                if(sys.ProvinceId != null) {
                    var m = areaList.FirstOrDefault(a => a.Id == sys.ProvinceId.Value);
                    if(m != null) {
                        ProvinceDisplay = m.Data;
                    }
                }
                if(sys.CityId != null) {
                    var m = areaList.FirstOrDefault(a => a.Id == sys.CityId.Value);
                    if(m != null) {
                        CityDisplay = m.Data;
                    }
                }
                if(sys.AreaId != null) {
                    var m = areaList.FirstOrDefault(a => a.Id == sys.AreaId.Value);
                    if(m != null) {
                        AreaDisplay = m.Data;
                    }
                }
            }

            // An Id of zero or less means a new record. After a successful Add, the saved row is
            // re-read by its new Id so the response holds the stored values plus the display
            // names. A failed Add returns its own result unchanged.
            if(sys.Id <= 0) {
                SysActionResult rett = new SysActionResult();
                ret = _CompanyInfoService.Add(sys);
                if(ret.Success) {
                    rett = _CompanyInfoService.FindOne(((CompanyInfo)ret.Entity).Id);
                    // The handler is attached before PureData is read and copied into ret.
                    rett.OnParseEntity += new EventHandler<ParseEntityEventArgs>((obj, arg) => {
                        CompanyInfo model = arg.Entity as CompanyInfo;
                        if(model == null) {
                            return;
                        }
                        arg.JObject.Add("CountryDisplay", CountryDisplay);
                        arg.JObject.Add("ProvinceDisplay", ProvinceDisplay);
                        arg.JObject.Add("CityDisplay", CityDisplay);
                        arg.JObject.Add("AreaDisplay", AreaDisplay);
                    });
                    ret.PureData = rett.PureData;
                    ret.Success = true;
                    ret.Message = "保存成功";
                }
            } else {
                // The update path clears the session before Modify and then re-reads the row.
                // PureData is copied whatever the outcome, but the success message is set only
                // when Modify succeeded.
                _CompanyInfoService.BaseRepository.CurrentSession.Clear();
                ret = _CompanyInfoService.Modify(sys);
                SysActionResult rett = new SysActionResult();
                rett = _CompanyInfoService.FindOne(sys.Id);
                rett.OnParseEntity += new EventHandler<ParseEntityEventArgs>((obj, arg) => {
                    CompanyInfo model = arg.Entity as CompanyInfo;
                    if(model == null) {
                        return;
                    }
                    arg.JObject.Add("CountryDisplay", CountryDisplay);
                    arg.JObject.Add("ProvinceDisplay", ProvinceDisplay);
                    arg.JObject.Add("CityDisplay", CityDisplay);
                    arg.JObject.Add("AreaDisplay", AreaDisplay);
                });
                ret.PureData = rett.PureData;
                if(ret.Success) {
                    ret.Success = true;
                    ret.Message = "保存成功";
                }
            }
            return ToJsonContentResult(ret);
        }

        #endregion
    }
}
