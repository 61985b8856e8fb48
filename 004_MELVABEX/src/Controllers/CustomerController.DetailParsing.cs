/*
 * Adds extra fields to the JSON built for an entity while it is being parsed, so the client gets
 * navigation data, permission flags and area names along with the record. The handler takes the
 * target JObject and the entity from the event args. Everything else comes from state held on the
 * enclosing scope (authEntity, parent, preCustomer, nextCustomer, model, careas, curr, factory),
 * so that state has to be filled before parsing raises the event. Navigation data is added only
 * for the "CustomerDetail" event. The permission flags are added for any event whose entity is a
 * Customer, and area names for any ChannelAgent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        private sealed partial class CustomerDetailScope
        {
            /// <summary>
            /// Writes straight into args.JObject. Newtonsoft's JObject.Add throws if the property
            /// already exists, so the incoming object must not already hold any key added here.
            /// </summary>
            public void OnEntityBeingParsed(object sender, ParseEntityEventArgs args)
            {
                JObject result = args.JObject;
                JObject preEntity, nextEntity;
                Customer customer;
                bool HasAuthorize_UpdFlag, isAuthorize_TrackFlag, HasAuthorize_TrackFlag, HasAuthorize_CalledNumFlag, HasAuthorize_ChangeOwnerFlag, isShareEnabled, HasAuthorize_EntityFlag;
                SettingCustomer setting;
                ChannelAgent agent;

                // Only this event name adds res, parent, preEntity and nextEntity; the customer
                // and agent blocks below run whatever the event is.
                if (args.Event == "CustomerDetail")
                {
                    #region 客户详情页面

                    result.Add("res", authEntity);
                    // A missing parent becomes an empty string rather than JSON null, so the
                    // client always gets a string.
                    result.Add("parent", parent == null ? "" : parent.Name);

                    preEntity = new JObject();
                    // Only the first row is read. An empty table still adds the key, with an empty
                    // object {} as its value.
                    if (preCustomer.Rows.Count > 0)
                    {
                        preEntity.Add("ID", preCustomer.Rows[0]["ID"].ToString());
                        preEntity.Add("Name", preCustomer.Rows[0]["Name"].ToString());
                    }
                    result.Add("preEntity", preEntity);

                    nextEntity = new JObject();
                    if (nextCustomer.Rows.Count > 0)
                    {
                        nextEntity.Add("ID", nextCustomer.Rows[0]["ID"].ToString());
                        nextEntity.Add("Name", nextCustomer.Rows[0]["Name"].ToString());
                    }
                    result.Add("nextEntity", nextEntity);

                    #endregion
                }

                customer = args.Entity as Customer;
                if (customer != null)
                {
                    // Every flag starts false, so a user without authEntity gets false for all six
                    // keys written below.
                    HasAuthorize_UpdFlag = false;
                    isAuthorize_TrackFlag = false;
                    HasAuthorize_TrackFlag = false;
                    HasAuthorize_CalledNumFlag = false;
                    HasAuthorize_ChangeOwnerFlag = false;
                    isShareEnabled = false;
                    HasAuthorize_EntityFlag = false;

                    setting = factory.Create<SettingCustomer>(false, null).FirstOrDefault();
                    // Sharing counts only for customers of Type 0, and only when a setting record
                    // exists. Only the first record from the factory is used.
                    if (setting != null && customer.Type == 0)
                    {
                        isShareEnabled = setting.IsShareEnabled;
                    }

                    // The per-category checks run only when authEntity is true; otherwise "entity"
                    // and every permission flag stay false.
                    if (authEntity)
                    {
                        HasAuthorize_EntityFlag = true;

                        // A null SuperiorCategoryId becomes 0 and falls to the default branch,
                        // where only a super admin gets rights.
                        switch (customer.SuperiorCategoryId.GetValueOrDefault())
                        {
                            case 10103:
                            case 10107:
                                // Each category case follows the same pattern for permission
                                // codes: suffix 03 is update, 04 track, 05 call track and 07
                                // called-number, all checked against the customer's owner. Suffix
                                // 06, change owner, is checked with owner 0. For example, category
                                // 10131 checks 1020303 to 1020307. An open customer (IsOpen) can
                                // be updated whatever the permission check returns.
                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020103, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020104, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020105, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020107, customer.Owner.Value, AuthCheckBehavior.Return);
                                // Changing the owner needs sharing enabled and either super admin
                                // or the 06 permission. If isShareEnabled is false, the flag is
                                // false even for a super admin.
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020106, 0, AuthCheckBehavior.Return));
                                break;

                            case 10131:
                                #region 领订

                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020303, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020304, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020305, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020307, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020306, 0, AuthCheckBehavior.Return));
                                break;

                                #endregion

                            case 10132:
                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020403, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020404, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020405, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020407, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020406, 0, AuthCheckBehavior.Return));
                                break;

                            case 10133:
                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020503, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020504, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020505, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020507, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020506, 0, AuthCheckBehavior.Return));
                                break;

                            case 10134:
                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020603, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020604, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020605, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020607, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020606, 0, AuthCheckBehavior.Return));
                                break;

                            case 10135:
                                #region WIFI

                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020703, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020704, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020705, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020707, customer.Owner.Value, AuthCheckBehavior.Return);
                                // This category never allows an owner change, even when sharing is
                                // enabled and the user is a super admin.
                                HasAuthorize_ChangeOwnerFlag = false;
                                break;

                                #endregion

                            case 11170:
                                HasAuthorize_UpdFlag = curr.HasAuthorize(1020803, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.HasAuthorize(1020804, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_TrackFlag = curr.HasAuthorize(1020805, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_CalledNumFlag = curr.HasAuthorize(1020807, customer.Owner.Value, AuthCheckBehavior.Return);
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && (curr.IsSuperAdmin || curr.HasAuthorize(1020806, 0, AuthCheckBehavior.Return));
                                break;

                            default:
                                // Categories without a case grant rights only to super admins,
                                // plus update on open customers.
                                HasAuthorize_UpdFlag = curr.IsSuperAdmin || customer.IsOpen;
                                isAuthorize_TrackFlag = curr.IsSuperAdmin;
                                HasAuthorize_TrackFlag = curr.IsSuperAdmin;
                                HasAuthorize_CalledNumFlag = curr.IsSuperAdmin;
                                HasAuthorize_ChangeOwnerFlag = isShareEnabled && curr.IsSuperAdmin;
                                break;
                        }
                    }

                    #region 国漫客户、机构客户不可转移、不可查看被叫记录

                    // This block runs after the switch and overrides its result, so even a super
                    // admin loses owner change and called-number access for these two types. The
                    // test reads the scope's model.Type, not customer.Type.
                    if (model.Type == Customer.INTERNATIONALTYPE || model.Type == Customer.COMPANYTYPE)
                    {
                        // Clearing these flags leaves the update and track flags untouched.
                        HasAuthorize_ChangeOwnerFlag = false;
                        HasAuthorize_CalledNumFlag = false;
                    }

                    #endregion

                    // The JSON keys do not follow the variable names: isAuthorize_TrackFlag is
                    // sent as resToTrack, and HasAuthorize_TrackFlag as resToCallTrack.
                    result.Add("resToUpdate", HasAuthorize_UpdFlag);
                    result.Add("resToTrack", isAuthorize_TrackFlag);
                    result.Add("resToCallTrack", HasAuthorize_TrackFlag);
                    result.Add("resToCalledTrack", HasAuthorize_CalledNumFlag);
                    result.Add("resToChangeOwner", HasAuthorize_ChangeOwnerFlag);
                    // "entity" just repeats authEntity for customers, because the flag was set
                    // only in that branch.
                    result.Add("entity", HasAuthorize_EntityFlag);
                }

                // This is separate from the customer block; the entity is either a ChannelAgent or
                // a Customer, so at most one of the two blocks adds keys.
                agent = args.Entity as ChannelAgent;
                // When careas is null, no "cas" key is added at all. An empty list still adds
                // "cas" with an empty string.
                if (agent != null && careas != null)
                {
                    List<string> areaNames = new List<string>();
                    foreach (ChannelArea area in careas)
                    {
                        areaNames.Add(area.Name);
                    }
                    // Names are joined with commas and no spaces; for example, areas "East" and
                    // "West" become "East,West".
                    result.Add("cas", string.Join(",", areaNames));
                }
            }
        }
    }
}
