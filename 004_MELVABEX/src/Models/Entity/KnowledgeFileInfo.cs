using System;
using System.IO;
using System.Web.Hosting;
using Brivenex.QDF;
using MELVABEX.Utils;

namespace MELVABEX.Models.Entity
{
    /// <summary>A file of the knowledge base (KnowledgeController.HomeAndNodes's FileInfo): Name is the stored file under its folder, OriginalName the uploaded name.</summary>
    public class KnowledgeFileInfo : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string OriginalName { get; set; }
        public virtual string FormattedSize { get; set; }
        public virtual long CategoryId { get; set; }
        public virtual KnowledgeCategory KnowledgeCategory { get; set; }
        public virtual string Creator { get; set; }
        public virtual DateTime UploadTime { get; set; }
        public virtual EntityStatus Status { get; set; }
        public virtual int AccessCount { get; set; }

        /// <summary>Stores the stream under the folder (a virtual path) with a new name and records the file as the member's.</summary>
        public static KnowledgeFileInfo Save(string fileName, Stream stream, string folder, MemberShip identity)
        {
            var info = new KnowledgeFileInfo { OriginalName = Path.GetFileName(fileName), Name = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName), Creator = identity.Current.FullName, UploadTime = DateTime.Now, AddTime = DateTime.Now, Status = EntityStatus.Normal };
            var path = HostingEnvironment.MapPath(folder + info.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = System.IO.File.Create(path)) stream.CopyTo(file);
            info.FormattedSize = FormatSize(new System.IO.FileInfo(path).Length);
            MELVABEX.Models.DataFacade.CurrentSession.Save(info);
            return info;
        }

        /// <summary>Removes the stored file.</summary>
        public static void Delete(KnowledgeFileInfo info, string folder)
        {
            System.IO.File.Delete(HostingEnvironment.MapPath(folder + info.Name));
        }

        private static string FormatSize(long size)
        {
            return size < 1024 ? size + " B" : size < 1024 * 1024 ? (size / 1024.0).ToString("0.#") + " KB" : (size / 1024.0 / 1024).ToString("0.#") + " MB";
        }
    }
}
