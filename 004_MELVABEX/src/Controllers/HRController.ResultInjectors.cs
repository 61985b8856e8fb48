/*
 * Attaches callbacks to a SysActionResult so that, as it turns HR data into JSON, extra fields are
 * added for certain property or entity names. InjecttrainedRecord looks up an employee's training
 * record in a list the caller has already loaded. InjectMemberShip adds permission flags worked
 * out from the caller's MemberShip. Both methods only subscribe handlers. The lambdas keep their
 * arguments and run later, when the result raises OnParseProp or OnParseEntity, so the list and
 * the membership must still hold the wanted state at that time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// Each call subscribes one more handler to the same result.
        /// </summary>
        private void InjecttrainedRecord(SysActionResult ret, List<TrainedRecord> records)
        {
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("assess"))
                {
                    bool found = false;
                    bool flag = false;
                    long rid = 0; TrainedRecord r;
                    // The assess value is read as an employee id, and long.Parse throws if its
                    // text is not a whole number.
                    long id = long.Parse(args.Val.ToString());
                    // Only the first record with a matching EmployeeId is used. With no match the
                    // defaults stay: an id with no record gives hasrecord false, isestimate false
                    // and recordid 0.
                    r = records.Where(a => a.EmployeeId == id).FirstOrDefault();
                    if (r != null)
                    {
                        found = true;
                        flag = r.IsEstimate;
                        rid = r.Id;
                    }
                    args.JObject.Add("hasrecord", found);
                    args.JObject.Add("isestimate", flag);
                    args.JObject.Add("recordid", rid);
                    // Returns without setting Handled, unlike the record branch below.
                    return;
                }
                else if (args.PropName.Equals("record"))
                {
                    var obj = args.Val as Group;
                    // A value that is not a Group adds nothing and leaves Handled as it was.
                    if (obj == null) return;
                    args.JObject.Add("empid", obj.Id);
                    args.Handled = true;
                }
            };
        }
        private void InjectMemberShip(SysActionResult ret, MemberShip memberShip, long? tId, string keyword)
        {
            ret.OnParseEntity += (sender, args) =>
            {
                // These entity checks compare names case-sensitively, while the property handler
                // below ignores case.
                if (args.PropName.Equals("MyHR"))
                {
                    args.JObject.Add("HRHR_HRHR", memberShip.HasAuthorize(6040202L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("HRHR_HRHRSTATIC", memberShip.HasAuthorize(6040204L, 0L, AuthCheckBehavior.Return));
                }
                if (args.PropName.Equals("UserIsNeedCheck"))
                {
                    args.JObject.Add("HRHR_HRDOC", memberShip.HasAuthorize(6040203L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("HRHR_HRHRSTATIC", memberShip.HasAuthorize(6040204L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("HRHR_HRHROFFER", memberShip.HasAuthorize(6040205L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("HRHR_HRHRRECIP", memberShip.HasAuthorize(6040206L, 0L, AuthCheckBehavior.Return));
                }
            };
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("UserIsNeedCheck", StringComparison.CurrentCultureIgnoreCase))
                {
                    args.JObject.Add("HRHR_HRDOC", memberShip.HasAuthorize(AuthCodeExtension.HRHRDOC, 0, AuthCheckBehavior.Return));
                    // The branches are tried in order. HRHRSTATIC rights add the HRHR_ keys.
                    // Failing that, HREQSTATIC rights add the HR_HREQ_ keys. Otherwise each flag
                    // needs both SelfHasAuth for its index and the matching code.
                    if (memberShip.HasAuthorize(AuthCodeExtension.HRHRSTATIC, 0, AuthCheckBehavior.Return))
                    {
                        args.JObject.Add("HRHR_HRHRSTATIC", memberShip.HasAuthorize(AuthCodeExtension.HRHRSTATIC, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HRHR_HRHROFFER", memberShip.HasAuthorize(AuthCodeExtension.HRHROFFER, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HRHR_HRHRRECIP", memberShip.HasAuthorize(AuthCodeExtension.HRHRRECIP, 0, AuthCheckBehavior.Return));
                    }
                    else if (memberShip.HasAuthorize(AuthCodeExtension.HREQSTATIC, 0, AuthCheckBehavior.Return))
                    {
                        args.JObject.Add("HR_HREQ_HRHRSTATIC", memberShip.HasAuthorize(AuthCodeExtension.HREQSTATIC, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HR_HREQ_HRHROFFER", memberShip.HasAuthorize(AuthCodeExtension.HREQOFFER, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HR_HREQ_HRHRRECIP", memberShip.HasAuthorize(AuthCodeExtension.HREQRECIP, 0, AuthCheckBehavior.Return));
                    }
                    
                    else
                    {
                        // For example, a user for whom SelfHasAuth(2, tId, keyword) and HRHROFFER
                        // both pass gets HRHR_HRHROFFER true. If SelfHasAuth(3) fails,
                        // HRHR_HRHRRECIP is false even when the HRHRRECIP code passes.
                        args.JObject.Add("HRHR_HRHRSTATIC", memberShip.SelfHasAuth(1, tId, keyword) && memberShip.HasAuthorize(AuthCodeExtension.HRHRSTATIC, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HRHR_HRHROFFER", memberShip.SelfHasAuth(2, tId, keyword) && memberShip.HasAuthorize(AuthCodeExtension.HRHROFFER, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("HRHR_HRHRRECIP", memberShip.SelfHasAuth(3, tId, keyword) && memberShip.HasAuthorize(AuthCodeExtension.HRHRRECIP, 0, AuthCheckBehavior.Return));
                    }

                    // Handled is set here only for UserIsNeedCheck; other names leave it
                    // untouched.
                    args.Handled = true;
                }
            };
        }
    }
}
