/*
 * Runs a packaged update task from a directory. The first DLL found there is read into memory and
 * loaded. The first exported type whose direct base type is UpdateTask is then constructed with
 * the task directory and a mapped thread-list folder, and its steps run in a fixed order: SQL
 * commands, file deletion, file copying, then removal of the task directory. Messages the task
 * gathers in Exceptions are joined into one exception, and any failure leaves Execute as a
 * MELVABEXException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.IO;
using MELVABEX.Models.Exceptions;

namespace MELVABEX.Utils
{
    #region 概述 
    /// <summary>更新任务执行器</summary>
    
    #endregion
    public class CRMUpdateTaskExecuter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        static Assembly PerformFileDeploy(object taskDll)
        {
            // The DLL is read into a byte array and the assembly is loaded from those bytes rather
            // than from its path.
            byte[] assemblyBytes = System.IO.File.ReadAllBytes((string)taskDll);//执行读取全部字节方法
            Assembly taskAssembly = Assembly.Load(assemblyBytes);//将字节载入程序集
            return taskAssembly;//返回程序集
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Execute(string taskPath)
        {
            Assembly taskAssembly= null;//程序集
            ConstructorInfo taskConstructor = null;//指定任务的构造函数
            MELVABEX.Utility.UpdateTask task = null;//调用更新任务类

            try
            {
                //查找任务目录下的程序集文件
                string taskDllFile = Directory.GetFiles(taskPath, @"*.dll").FirstOrDefault();
                // FirstOrDefault yields null when the directory holds no DLL, which lands here. If
                // there are several DLLs, whichever GetFiles lists first is used.
                if (string.IsNullOrEmpty(taskDllFile) || !System.IO.File.Exists(taskDllFile))
                {
                    throw new MELVABEXException(CloseXmlView.CloseNext, "", new Exception("没有获取到任何更新任务"));
                }
                else
                {
                    //执行文件发布
                    taskAssembly = PerformFileDeploy(taskDllFile);
                    //找到基类型为UpdateTask的类型
                    Type taskType = taskAssembly.GetExportedTypes().Where(m => m.BaseType != null && m.BaseType.FullName == typeof(MELVABEX.Utility.UpdateTask).FullName).FirstOrDefault();
                    // The base type is compared by full name, not by Type identity, and only the
                    // direct base is checked.
                    if (taskType != null)
                    {
                        // GetConstructor finds only a public constructor taking exactly two
                        // strings: the task directory and the mapped thread-list path.
                        taskConstructor = taskType.GetConstructor(new Type[] { typeof(string), typeof(string) });
                        // This needs a current HTTP request, because the site-rooted virtual path
                        // is mapped through it to a physical folder.
                        string taskThreadMapPath = System.Web.HttpContext.Current.Server.MapPath(@"/Task/UpdateTaskThreadList");
                        task =(MELVABEX.Utility.UpdateTask )taskConstructor.Invoke(new object[] { taskPath, taskThreadMapPath });//new 构造

                        //1.执行sql语句
                        task.ExecuteUpdateSqlCommand();
                        //2.删除文件
                        task.DeleteFiles();
                        //3.拷贝文件
                        task.CopyFiles();
                        //5.清除任务文件
                        task.DeleteTaskPath();
                        //6.返回异常信息的集合
                        List<string> exList = new List<string>();

                        // Every message is collected. If the task reports none, the joined
                        // exception is built but never thrown.
                        foreach (var item in task.Exceptions)
                        {
                            exList.Add(item.Message);
                        }
                        //7.构建异常对象
                        Exception exc = new Exception(string.Join(Environment.NewLine, exList));
                        //8.如果任务异常数量不为0,则抛出CBCRMException异常
                        if (task.Exceptions.Count() > 0)
                        {
                            throw new MELVABEXException(CloseXmlView.Exception, "", exc);
                        }
                    }
                    else
                    {
                        throw new MELVABEXException(CloseXmlView.CloseNext, "", new Exception("获取更新任务类失败"));
                    }
                }
            }
            catch (Exception ex)
            {
                string info = ex.Message;
                // Every exception from the try block, including the MELVABEXException instances
                // thrown above, is wrapped again here. Its message becomes the first argument and
                // the original is kept as the inner exception.
                throw new MELVABEXException(info, "", ex);
            }
            finally
            {
                task = null;
                taskConstructor = null;
                taskAssembly = null;
            }
        }

    }

}
