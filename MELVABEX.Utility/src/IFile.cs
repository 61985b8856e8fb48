using System.Collections.Generic;
using System.IO;

namespace MELVABEX.Common
{
    /// <summary>
    /// 文件导出/导入
    /// </summary>
    public interface IFile
    {
        void Write<TEntity>(IList<TEntity> source, IDictionary<string, string> fieldDisplay, string fileName, Stream stream = null, string headTitle = "");

        IEnumerable<TEntity> Read<TEntity>(string path, IDictionary<string, string> fieldDisplay) where TEntity : new();
    }
}
