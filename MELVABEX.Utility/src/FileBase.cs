/*
 * Base for file exporters and importers: subclasses supply the content type and implement Write
 * and Read, and can call WriteToClient to send a generated file to the current HTTP response as a
 * download. WriteToClient sets the headers, hands the response stream to the caller's write
 * delegate, then flushes, closes and ends the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using MELVABEX.Common;

namespace MELVABEX.Utility
{
    public abstract class FileBase :IFile
    {
        /// <summary>
        /// 文件类型
        /// </summary>
        protected abstract string ContentType { get; }
        /// <summary>
        /// 写出流
        /// </summary>
        /// <typeparam name="TEntity">集合类型</typeparam>
        /// <param name="source">集合源</param>
        /// <param name="fieldDisplay">列名和输出头部对应变量名</param>
        /// <param name="stream">输出的流,没有则用Response.OutputStream</param>
        public abstract void Write<TEntity>(IList<TEntity> source, IDictionary<string, string> fieldDisplay, string fileName, Stream stream = null, string headTitle = "");

        /// <summary>
        /// 读出流
        /// </summary>
        /// <typeparam name="TEntity">集合类型</typeparam>
        /// <param name="path">文件的路径</param>
        /// <param name="fieldDisplay">列名和输出头部对应变量名</param> 
        public abstract IEnumerable<TEntity> Read<TEntity>(string path, IDictionary<string, string> fieldDisplay) where TEntity : new();

        /// <summary>
        /// 写到客户端
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="writeCall">写出流</param>
        protected virtual void WriteToClient(string fileName, Action<Stream> writeCall)
        {
            // A null or empty file name skips the download entirely, so the write delegate is
            // never invoked.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Clearing first drops any buffered output, so only the file bytes reach the
                // client.
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName));
                HttpContext.Current.Response.ContentType = ContentType;

                writeCall.Invoke(HttpContext.Current.Response.OutputStream);

                HttpContext.Current.Response.OutputStream.Flush();
                HttpContext.Current.Response.OutputStream.Close();
                HttpContext.Current.Response.Flush();
                // Ending the response stops further page processing once the file has been sent.
                HttpContext.Current.Response.End();
            }
        }

    }
}
