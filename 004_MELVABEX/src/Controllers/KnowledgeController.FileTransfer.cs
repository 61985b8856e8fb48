/*
 * Serves knowledge documents as files: removing them from disk and from storage, accepting
 * standalone uploads, streaming downloads, and shaping user and category properties into JSON.
 * Both delete actions check permission code 8030004 with AuthCheckBehavior.Return and branch on
 * the returned flag. DocumentsRemove deletes only paths inside the upload root, as decided by
 * IsInUploadFolder. Download picks a content type from the static ContentTypes table by file
 * extension. The Attach methods subscribe lazily created, statically cached handlers to a
 * SysActionResult's OnParseProp event, and those handlers rewrite matching properties as nested
 * JSON objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
	public partial class KnowledgeController : BaseController
	{
		#region fields
		/// <summary>
		/// These delegates are created on the first attach and kept in static fields, so every
		/// subscription from any request reuses the same instance.
		/// </summary>
		private static System.EventHandler<MELVABEX.Utils.ParsePropEventArgs> cachedUserPropParser, cachedCategoryPropParser;
		/// <summary>
		/// Keys are matched against Path.GetExtension output with the default case-sensitive
		/// comparer, and several extensions share one content type; the capacity of 15 equals the
		/// entry count.
		/// </summary>
		private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(15)
		{
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93988), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94144) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93998), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94144) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94010), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94184) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94020), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94184) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94032), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94236) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94042), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94236) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94054), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94298) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94064), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94332) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94074), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94384) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94084), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94444) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94094), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94466) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94104), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94488) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94114), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94510) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94124), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94548) },
			{ e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94134), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94610) }
		};
		#endregion

		#region methods

		/// <summary>
		/// 删除文档
		/// </summary>
		[System.Web.Mvc.HttpGet]
		[MELVABEX.Utils.SysLogFilter("删除文档")]
		public System.Web.Mvc.ActionResult DocumentDelete(MELVABEX.Models.Entity.Documents model, MELVABEX.Utils.MemberShip memberShip, long id)
		{
			// The flag is computed once and drives both whether anything is deleted and which
			// message and success value are returned.
			bool HasAuthorize = memberShip.HasAuthorize(8030004L, 0L, AuthCheckBehavior.Return);

			if (HasAuthorize)
			{
				// With an empty Path or a file already gone, the disk step is skipped but the
				// record is still deleted.
				if (!string.IsNullOrEmpty(model.Path))
				{
					string fullPath = Server.MapPath(model.Path);

					if (System.IO.File.Exists(fullPath))
					{
						System.IO.File.Delete(fullPath);
					}
				}

				// The file is removed before the record, so a failing file delete throws before
				// the record is touched.
				model.Delete();
			}

			// model.Id is echoed in every case, including a denied request.
			return ToJson(HasAuthorize, HasAuthorize ? e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(38254) : e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93264), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), model.Id, null);
		}

		/// <summary>
		/// 文档独立上传
		/// </summary>
		[System.Web.Mvc.HttpPost]
		[MELVABEX.Utils.SysLogFilter("文档独立上传")]
		public System.Web.Mvc.ActionResult Upload()
		{
			// Only the first posted file is handled, and the code assumes at least one was sent.
			System.Web.HttpPostedFileBase file = Request.Files[0];
			string virtualPath = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93834);
			string uploadPath = Server.MapPath(virtualPath);

			// The physical root is created on first use, so a fresh deployment needs no setup.
			if (!Directory.Exists(uploadPath))
			{
				Directory.CreateDirectory(uploadPath);
			}

			string relativePath = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93860);
			MELVABEX.Utility.UploadFile uploadFile = new MELVABEX.Utility.UploadFile(file, uploadPath, relativePath, 4000m);

			// StatrUpFile reports success and fills FileName, UploadPath, FileSize and Message,
			// which both responses read.
			if (uploadFile.StatrUpFile())
			{
				// FileUrl is plain concatenation of the virtual root and UploadPath, while
				// FilePath returns UploadPath without the root.
				return ToJson(true, "", e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), new { FileName = (string)uploadFile.FileName, FileUrl = virtualPath + uploadFile.UploadPath, FileSize = uploadFile.FileSize, FilePath = (string)uploadFile.UploadPath }, null);
			}

			// On failure the client gets UploadFile's own Message text.
			return ToJson(false, (string)uploadFile.Message, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), null, null);
		}

		/// <summary>
		/// 删除文件
		/// </summary>
		[System.Web.Mvc.HttpGet]
		public System.Web.Mvc.ActionResult DocumentsRemove(MELVABEX.Utils.MemberShip memberShip, string path)
		{
			if (!memberShip.HasAuthorize(8030004L, 0L, AuthCheckBehavior.Return))
			{
				return ToJson(false, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93264), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), null, null);
			}

			// An empty path, a path outside the root and a missing file all return success, so the
			// response does not say whether anything was deleted.
			if (!string.IsNullOrEmpty(path))
			{
				string fullPath = Server.MapPath(path);

				// The root check runs first, so paths outside the upload folder are never probed
				// on disk.
				if (IsInUploadFolder(fullPath) && System.IO.File.Exists(fullPath))
				{
					System.IO.File.Delete(fullPath);
				}
			}

			return ToJson(true, "", e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), null, null);
		}

		private bool IsInUploadFolder(string fullPath)
		{
			string root = Path.GetFullPath(Server.MapPath(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93834)))
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(fullPath);
			// The comparison ignores case, matching how Windows paths are resolved.
			return target.StartsWith(root, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// 下载文件
		/// </summary>
		[System.Web.Mvc.HttpGet]
		[MELVABEX.Utils.SysLogFilter("下载文件")]
		public System.Web.Mvc.FileResult Download(MELVABEX.Models.Entity.Documents model, MELVABEX.Utils.MemberShip memberShip, long id)
		{
			string fileName = string.Empty;
			string key = Path.GetExtension(model.Name);
			string contentType;

			// An unknown or missing extension leaves the content type as an empty string.
			if (key != null && ContentTypes.TryGetValue(key, out contentType))
			{
				fileName = contentType;
			}

			// The looked-up value goes in the content-type argument, and the download name comes
			// from the stored path, not model.Name.
			return File(Server.MapPath(model.Path), fileName, Path.GetFileName(model.Path));
		}

		/// <summary>
		/// ret must be a SysActionResult, or the cast throws; attaching twice to one result
		/// subscribes the handler twice.
		/// </summary>
		private static void AttachUserPropParser(object ret)
		{
			if (cachedUserPropParser == null)
			{
				cachedUserPropParser = new System.EventHandler<MELVABEX.Utils.ParsePropEventArgs>(ParseUserProp);
			}
			((MELVABEX.Utils.SysActionResult)ret).OnParseProp += cachedUserPropParser;
		}

		private static void ParseUserProp(object sender, MELVABEX.Utils.ParsePropEventArgs args)
		{
			// Other property names return unhandled so other handlers or default serialization can
			// process them.
			if (args.PropName != e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
			{
				return;
			}

			// A null or non-User value is still marked handled, but nothing is written for it.
			User user = args.Val as User;

			if (user != null)
			{
				JObject json = new JObject();
				json[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2708)] = user.UserName;
				json[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728)] = user.FullName;
				json[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658)] = user.Id;
				// The indexer overwrites any value already present under the property name.
				args.JObject[args.PropName] = json;
			}

			args.Handled = true;
		}

		private static void AttachCategoryPropParser(object ret)
		{
			if (cachedCategoryPropParser == null)
			{
				cachedCategoryPropParser = new System.EventHandler<MELVABEX.Utils.ParsePropEventArgs>(ParseCategoryProp);
			}
			((MELVABEX.Utils.SysActionResult)ret).OnParseProp += cachedCategoryPropParser;
		}

		private static void ParseCategoryProp(object sender, MELVABEX.Utils.ParsePropEventArgs args)
		{
			// This handler covers both the category and user properties, so one subscription
			// serves both.
			if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2630))
			{
				KnowledgeCategory category = args.Val as KnowledgeCategory;
				JObject json = new JObject();

				if (category != null)
				{
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), (object)category.Id));
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (object)category.Name));
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94634), (object)category.Sort));
				}
				else
				{
					// A missing category still produces the same three keys, holding empty
					// strings, so clients see a stable shape.
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), (object)""));
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (object)""));
					json.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(94634), (object)""));
				}

				// JObject.Add throws if the key already exists, unlike the indexer used for users.
				args.JObject.Add(new JProperty(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2630), (object)json));
				args.Handled = true;
				return;
			}

			// This user branch repeats ParseUserProp's logic.
			if (args.PropName != e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
			{
				return;
			}

			User user = args.Val as User;

			if (user != null)
			{
				JObject userJson = new JObject();
				userJson[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2708)] = user.UserName;
				userJson[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728)] = user.FullName;
				userJson[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658)] = user.Id;
				args.JObject[args.PropName] = userJson;
			}

			args.Handled = true;
		}

		#endregion
	}
}
