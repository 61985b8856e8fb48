/*
 * Writes selected properties of a SysActionResult as small nested JSON objects, or marks them
 * handled with nothing written, by subscribing handlers to its OnParseEntity and OnParseProp
 * events. Each Attach method casts its object argument to SysActionResult, so it must be given
 * one, and it must run before the events are raised for its handlers to be called. Each property
 * handler matches on the property name and sets Handled for any name it claims. Two helpers
 * collect nullable ids from Books or BooksList items into a list the caller supplies.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {

        /// <summary>
        /// Adds the item's DepatrID to ids and returns that same list, skipping nulls and keeping
        /// duplicates: starting from [3], items with ids 7, null and 7 give [3, 7, 7]. A non-Books
        /// item throws InvalidCastException, and a null item throws NullReferenceException.
        /// </summary>
        private static List<long> AddDepartmentId(List<long> ids, object item)
        {
            long? departmentId = ((Books)item).DepatrID;
            if (departmentId.HasValue)
            {
                ids.Add(((Books)item).DepatrID.Value);
            }
            return ids;
        }

        /// <summary>
        /// Same pattern as AddDepartmentId, for BooksList.BooksId.
        /// </summary>
        private static List<long> AddBooksId(List<long> ids, object item)
        {
            long? booksId = ((BooksList)item).BooksId;
            if (booksId.HasValue)
            {
                ids.Add(((BooksList)item).BooksId.Value);
            }
            return ids;
        }

        /// <summary>
        /// Calling this twice on the same result subscribes each handler twice.
        /// </summary>
        private static void AttachUserParsers(object ret)
        {
            ((SysActionResult)ret).OnParseEntity += ParseNoEntity;
            ((SysActionResult)ret).OnParseProp += ParseUserProp;
        }

        /// <summary>
        /// Takes no action, so this subscription adds no entity handling.
        /// </summary>
        private static void ParseNoEntity(object sender, ParseEntityEventArgs args)
        {
        }


        private static void AttachUpdateUserParser(object ret)
        {
            ((SysActionResult)ret).OnParseProp += ParseUpdateUserProp;
        }

        /// <summary>
        /// For the name from key 2854, writes a User as an object with only its Name and Id.
        /// Handled is set even when Val is not a User, so the property is claimed but nothing is
        /// written.
        /// </summary>
        private static void ParseUpdateUserProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
            {
                MELVABEX.Models.Entity.User user = args.Val as MELVABEX.Models.Entity.User;
                if (user != null)
                {
                    JObject userJson = new JObject();
                    userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), user.Name);
                    userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), user.Id);
                    // JObject.Add throws if args.JObject already has a property with this name.
                    args.JObject.Add(args.PropName, userJson);
                }
                args.Handled = true;
            }
        }

        private static void AttachHiddenPropParser(object ret)
        {
            ((SysActionResult)ret).OnParseProp += HideProp;
        }

        /// <summary>
        /// Claims the property named by key 115442 without writing it, whereas ParseAssetsProp
        /// writes that same name as an asset object.
        /// </summary>
        private static void HideProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115442))
            {
                args.Handled = true;
            }
        }

        private static void AttachAssetsParser(object ret)
        {
            ((SysActionResult)ret).OnParseProp += ParseAssetsProp;
        }

        private static void ParseAssetsProp(object sender, ParsePropEventArgs args)
        {
            // This branch repeats ParseUpdateUserProp.
            if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
            {
                MELVABEX.Models.Entity.User user = args.Val as MELVABEX.Models.Entity.User;
                if (user != null)
                {
                    JObject userJson = new JObject();
                    userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), user.Name);
                    userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), user.Id);
                    args.JObject.Add(args.PropName, userJson);
                }
                args.Handled = true;
            }
            if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115442))
            {
                FixedAssets assets = args.Val as FixedAssets;
                if (assets != null)
                {
                    JObject assetsJson = new JObject();
                    assetsJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), assets.Name);
                    assetsJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115458), assets.Code);
                    assetsJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115478), assets.Specification);
                    // The category and its parent are written only when they are set.
                    if (assets.AssetsType != null)
                    {
                        // The category holds only its name, and only one parent level is written,
                        // also name only.
                        JObject typeJson = new JObject();
                        typeJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), assets.AssetsType.Name);
                        if (assets.AssetsType.Parent != null)
                        {
                            JObject parentJson = new JObject();
                            parentJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), assets.AssetsType.Parent.Name);
                            typeJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2630), parentJson);
                        }
                        assetsJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(33672), typeJson);
                    }
                    args.JObject.Add(args.PropName, assetsJson);
                }
                args.Handled = true;
            }
        }

        private static System.EventHandler<ParsePropEventArgs> deletePropHandler;

        /// <summary>
        /// Reads the field when this runs, so a handler assigned to it afterwards is not added by
        /// an earlier call.
        /// </summary>
        private static void AttachDeleteParser(object ret)
        {
            ((SysActionResult)ret).OnParseProp += deletePropHandler;
        }
    }
}
