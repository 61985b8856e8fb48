/*
 * Applies an unpacked update package to a target root folder. The package files are moved there
 * with their relative paths kept, listed files under the target are deleted, a script file at the
 * package root is read if it exists, and the package folder is removed. Each caught failure is
 * added to a shared exception list and is rethrown only when WhenExceptionAbort is true.
 * Subclasses supply the delete list and may override any step, and the caller chooses the order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MELVABEX.Utility
{
    public abstract class UpdateTask
    {
        private string _updatePackageDecompressionRootPath;
        private string _crmRootPath;
        /// <summary>
        /// Every failure caught in CopyFiles, DeleteFiles and ExecuteUpdateSqlCommand is added here
        /// before ThrowException runs, so errors are kept even when the task does not abort.
        /// </summary>
        private List<Exception> _exceptions;
        /// <summary>
        /// Both roots get a trailing backslash, so "D:\pkg" becomes "D:\pkg\", which lets later
        /// Replace and Combine calls yield clean relative paths. A null argument throws at
        /// EndsWith.
        /// </summary>
        public UpdateTask(string updatePackageDecompressionRootPath, string crmRootPath)
        {
            _exceptions = new List<Exception>();
            _updatePackageDecompressionRootPath = updatePackageDecompressionRootPath;
            _crmRootPath = crmRootPath;
            if (!_crmRootPath.EndsWith("\\"))
            {
                _crmRootPath += "\\";
            }
            if (!_updatePackageDecompressionRootPath.EndsWith("\\"))
            {
                _updatePackageDecompressionRootPath += "\\";
            }
        }

        /// <summary>
        /// 需要删除的文件列表
        /// </summary>
        public abstract IEnumerable<string> NeedDeleteFiles { get; }

        /// <summary>
        /// 执行升级过程中捕获的所有异常
        /// </summary>
        public IEnumerable<Exception> Exceptions
        {
            get { return _exceptions; }
        }

        /// <summary>
        /// 遇到异常是否中止升级进程
        /// 子类可以重写此属性
        /// </summary>
        public virtual bool WhenExceptionAbort
        {
            get
            {
                // With the default true, the first failure leaves the current method, and the
                // files after it are not processed.
                return true;
            }
        }

        /// <summary>
        /// 抛出异常方法
        /// </summary>
        private void ThrowException(Exception exc)
        {
            // When this is false, the exception is only recorded and the calling loop moves on to
            // the next file.
            if (this.WhenExceptionAbort)
            {
                throw exc;
            }
        }

        /// <summary>
        /// 更新数据库所用的SQL脚本文件的路径
        /// 如果文件不存在 则跳过执行SQL脚本的过程
        /// 子类可以重写此属性
        /// </summary>
        public virtual string UpdateSqlCommandFile
        {
            get
            {
                // This name is resolved against the package root in ExecuteUpdateSqlCommand.
                return @"sql.txt";
            }
        }

        /// <summary>
        /// 完成文件的拷贝
        /// </summary>
        public virtual void CopyFiles()
        {
            // The whole recursive file list is fetched before any file is moved.
            string[] files = Directory.GetFiles(_updatePackageDecompressionRootPath, "*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                try
                {
                    if (!file.ToLower().Contains("EXCLUDED_PATH_MARKER"))
                    {
                        // The relative path comes from lowercasing and removing the root.
                        // "D:\Pkg\Bin\a.dll" with root "D:\pkg\" gives "bin\a.dll", which with
                        // target root "C:\crm\" becomes "C:\crm\bin\a.dll".
                        string newFilePathTemp = file.ToLower().Replace(_updatePackageDecompressionRootPath.ToLower(), "");
                        if (newFilePathTemp.StartsWith("\\"))
                        {
                            newFilePathTemp = newFilePathTemp.Substring(1);
                        }
                        string newFilePath = Path.Combine(_crmRootPath, newFilePathTemp);
                        // Everything before the last backslash is the target folder, and it is
                        // created if missing.
                        int index = newFilePath.LastIndexOf("\\");
                        string directoryPath = newFilePath.Substring(0, index);
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        // An existing target is overwritten, and then the source is deleted. If
                        // the copy throws, the source stays in place.
                        File.Copy(file, newFilePath, true);
                        File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    _exceptions.Add(ex);
                    ThrowException(ex);
                }
            }
        }

        /// <summary>
        /// 删除需要删除的文件
        /// </summary>
        public virtual void DeleteFiles()
        {
            // NeedDeleteFiles is read up to three times here, so overrides should return the same
            // sequence each time. Null or empty means nothing is deleted.
            if (this.NeedDeleteFiles != null && this.NeedDeleteFiles.Count() > 0)
            {
                foreach (var item in this.NeedDeleteFiles)
                {
                    // Each entry is taken as relative to the target root.
                    string file = Path.Combine(_crmRootPath, item);
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        _exceptions.Add(ex);
                        ThrowException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 执行升级数据所用的SQL脚本
        /// SQL脚本文件在解压缩的升级包的根目录下
        /// </summary>
        public virtual void ExecuteUpdateSqlCommand()
        {
            try
            {
                string sqlFile = Path.Combine(_updatePackageDecompressionRootPath, this.UpdateSqlCommandFile);
                // If the script file is missing, nothing is read and nothing is recorded.
                if (File.Exists(sqlFile))
                {
                    string connectionString = File.ReadAllText(sqlFile);
                }
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
                ThrowException(ex);
            }
        }


        /// <summary>
        /// Deletes the package folder with everything in it. Any failure is ignored and not added
        /// to Exceptions.
        /// </summary>
        public virtual void DeleteTaskPath()
        {
            try
            {
                if (Directory.Exists(_updatePackageDecompressionRootPath))
                {
                    Directory.Delete(_updatePackageDecompressionRootPath, true);
                }
            }
            catch
            {
            }
        }
    }
}
