/*
 * Shapes how related entities appear in the JSON of a SysActionResult by hooking handlers onto its
 * OnParseProp and OnParseEntity events. Each Attach method creates its handler delegate on its
 * first call, stores it in a static field, and subscribes that same delegate to the result it is
 * given. That argument must be a SysActionResult or the cast throws. The Parse methods are the
 * handlers: for each property name they recognise, they add a reduced object to args.JObject and
 * set Handled, and they leave all other names untouched. A handler only takes part if it is
 * attached before the result raises its events.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// These fields are static and shared by every call, so all subscriptions made by one
        /// Attach method use the same delegate instance.
        /// </summary>
        private static EventHandler<ParsePropEventArgs> creatorPropHandler, fixedAssetsTypePropHandler, userPropsHandler, creatorAndFixedAssetsPropHandler;
        private static EventHandler<ParseEntityEventArgs> fixedAssetsTypeEntityHandler;

        /// <summary>
        /// Handles Creator the same way as ParseCreatorProp and also flattens FixedAssets into its
        /// name, code, specification, unit and bill money, plus the type's name and its parent's
        /// name. For either name, Handled is set even when the value is not of the expected type,
        /// and then no key is added.
        /// </summary>
        private static void ParseCreatorAndFixedAssetsProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == "Creator")
            {
                User user = args.Val as User;
                if (user != null)
                {
                    JObject userJson = new JObject();
                    userJson.Add("RealName", user.FullName);
                    userJson.Add("Id", user.Id);
                    // JObject.Add throws if args.JObject already holds this key, so two handlers
                    // that both write Creator on one result would fail.
                    args.JObject.Add(args.PropName, userJson);
                }
                args.Handled = true;
            }
            if (args.PropName == "FixedAssets")
            {
                FixedAssets fixedAssets = args.Val as FixedAssets;
                if (fixedAssets != null)
                {
                    JObject assetsJson = new JObject();
                    assetsJson.Add("Name", fixedAssets.Name);
                    assetsJson.Add("Code", fixedAssets.Code);
                    assetsJson.Add("Specification", fixedAssets.Specification);
                    assetsJson.Add("Unit", fixedAssets.Unit);
                    // The cast sends BillMoney through JToken's conversion operator, so the
                    // Add(string, JToken) overload is the one used.
                    assetsJson.Add("BillMoney", (JToken)fixedAssets.BillMoney);
                    JObject typeJson = new JObject();
                    // Expects the asset to have a type; a top-level type with a null Parent gets
                    // an empty parent Name.
                    typeJson.Add("Name", fixedAssets.FixedAssetsType.Name);
                    JObject parentJson = new JObject();
                    parentJson.Add("Name", fixedAssets.FixedAssetsType.Parent != null ? fixedAssets.FixedAssetsType.Parent.Name : "");
                    typeJson.Add("Parent", parentJson);
                    assetsJson.Add("FixedAssetsType", typeJson);
                    args.JObject.Add(args.PropName, assetsJson);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// Call this once per result: a second call subscribes the delegate again, and the handler
        /// then runs twice for each property.
        /// </summary>
        private static void AttachCreatorParser(object ret)
        {
            if (creatorPropHandler == null)
            {
                creatorPropHandler = new EventHandler<ParsePropEventArgs>(ParseCreatorProp);
            }
            ((SysActionResult)ret).OnParseProp += creatorPropHandler;
        }

        private static void ParseCreatorProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == "Creator")
            {
                User user = args.Val as User;
                if (user != null)
                {
                    JObject userJson = new JObject();
                    userJson.Add("RealName", user.FullName);
                    userJson.Add("Id", user.Id);
                    args.JObject.Add(args.PropName, userJson);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// Hooks both the entity-level and the property-level handler for FixedAssetsType results,
        /// and fills each cached field on its own.
        /// </summary>
        private static void AttachFixedAssetsTypeParsers(object ret)
        {
            if (fixedAssetsTypeEntityHandler == null)
            {
                fixedAssetsTypeEntityHandler = new EventHandler<ParseEntityEventArgs>(ParseFixedAssetsTypeEntity);
            }
            ((SysActionResult)ret).OnParseEntity += fixedAssetsTypeEntityHandler;
            if (fixedAssetsTypePropHandler == null)
            {
                fixedAssetsTypePropHandler = new EventHandler<ParsePropEventArgs>(ParseFixedAssetsTypeProp);
            }
            ((SysActionResult)ret).OnParseProp += fixedAssetsTypePropHandler;
        }

        /// <summary>
        /// Adds QDPPTypeId holding the parent type's Id as a string, or an empty string for a
        /// top-level type; for example, a type whose Parent has Id 7 gets "7". Unlike the property
        /// handlers, it never sets Handled.
        /// </summary>
        private static void ParseFixedAssetsTypeEntity(object sender, ParseEntityEventArgs args)
        {
            if (args.PropName == "FixedAssetsType")
            {
                FixedAssetsType fixedAssetsType = args.Entity as FixedAssetsType;
                if (fixedAssetsType != null)
                {
                    args.JObject.Add(new JProperty("QDPPTypeId", fixedAssetsType.Parent != null ? fixedAssetsType.Parent.Id.ToString() : ""));
                }
            }
        }

        private static void ParseFixedAssetsTypeProp(object sender, ParsePropEventArgs args)
        {
            // Unlike ParseCreatorProp, the Creator written here also carries UserName. Names other
            // than the two cases fall through the switch unhandled.
            switch (args.PropName)
            {
                case "Creator":
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject userJson = new JObject();
                        userJson.Add("UserName", user.UserName);
                        userJson.Add("RealName", user.FullName);
                        userJson.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, userJson);
                    }
                    args.Handled = true;
                    break;
                // Parent is always written, with an empty Id and Name for a top-level type, so the
                // Parent object is present in both cases, whereas a null Creator adds no key.
                case "Parent":
                    FixedAssetsType parent = args.Val as FixedAssetsType;
                    JObject parentJson = new JObject();
                    if (parent != null)
                    {
                        parentJson.Add(new JProperty("Id", parent.Id));
                        parentJson.Add(new JProperty("Name", parent.Name));
                    }
                    else
                    {
                        parentJson.Add(new JProperty("Id", ""));
                        parentJson.Add(new JProperty("Name", ""));
                    }
                    args.JObject.Add(new JProperty("Parent", parentJson));
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Attaches the handler for entities that carry Creator, Applicant and Approver users; each
        /// one becomes an object with RealName taken from FullName and Id.
        /// </summary>
        private static void AttachUserPropsParser(object ret)
        {
            if (userPropsHandler == null)
            {
                userPropsHandler = new EventHandler<ParsePropEventArgs>(ParseUserProps);
            }
            ((SysActionResult)ret).OnParseProp += userPropsHandler;
        }

        private static void ParseUserProps(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == "Creator")
            {
                User creator = args.Val as User;
                if (creator != null)
                {
                    JObject creatorJson = new JObject();
                    creatorJson.Add("RealName", creator.FullName);
                    creatorJson.Add("Id", creator.Id);
                    args.JObject.Add(args.PropName, creatorJson);
                }
                args.Handled = true;
            }
            // The three checks are independent ifs on distinct names, so at most one of them
            // matches a given property.
            if (args.PropName == "Applicant")
            {
                User applicant = args.Val as User;
                if (applicant != null)
                {
                    JObject applicantJson = new JObject();
                    applicantJson.Add("RealName", applicant.FullName);
                    applicantJson.Add("Id", applicant.Id);
                    args.JObject.Add(args.PropName, applicantJson);
                }
                args.Handled = true;
            }
            if (args.PropName == "Approver")
            {
                User approver = args.Val as User;
                if (approver != null)
                {
                    JObject approverJson = new JObject();
                    approverJson.Add("RealName", approver.FullName);
                    approverJson.Add("Id", approver.Id);
                    args.JObject.Add(args.PropName, approverJson);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// Attaches ParseCreatorAndFixedAssetsProp, which handles both Creator and FixedAssets with
        /// a single delegate.
        /// </summary>
        private static void AttachPropParser(object ret)
        {
            if (creatorAndFixedAssetsPropHandler == null)
            {
                creatorAndFixedAssetsPropHandler = new EventHandler<ParsePropEventArgs>(ParseCreatorAndFixedAssetsProp);
            }
            ((SysActionResult)ret).OnParseProp += creatorAndFixedAssetsPropHandler;
        }
    }
}
