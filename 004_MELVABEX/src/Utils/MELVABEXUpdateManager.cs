/*
 * Drives software updates against a remote update server and keeps a local client flag in step
 * with a second state service. CheckUpdateable posts the local version, SN and UKey to /api/check.
 * DownloadUpdatePack posts the same data to /api/download, saves the returned stream as a
 * GUID-named zip under the site's /CRMUpdatePackage/ folder and returns that site-relative path,
 * which DecompressionPackage maps back to disk and extracts. CheckPelvoraUpdate and
 * UpdateUpdateState fetch tenant state and copy its UpdateOfDay into the current ClientFlage, and
 * RestartApp requests the current URL again and deletes the package folder. Both server addresses
 * are static and set once by the static constructor, and every method that uses
 * HttpContext.Current must run inside a web request.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using MELVABEX.Models;
using System.Net.Http;
using System.Threading.Tasks;
using System.Configuration;
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using System.Web;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Exceptions;
using MELVABEX.Models.Entity;
using Ionic.Zip;
using System.Net;

namespace MELVABEX.Utils
{
    /// <summary>
    /// CRM升级管理员
    /// </summary>

    public class MELVABEXUpdateManager
    {
        /// <summary>
        /// 日志工具
        /// </summary>
        private static ILog logger = LogManager.GetLogger("MELVABEX");

        /// <summary>
        /// 升级服务器位置
        /// </summary>
        protected static string updateServerUrl;

        /// <summary>
        /// Base address for CheckPelvoraUpdate; unlike updateServerUrl it is fixed in code rather
        /// than read from configuration.
        /// </summary>
        protected static string pelvoraServerUrl;

        /// <summary>
        /// 加载默认值
        /// </summary>
        static MELVABEXUpdateManager()
        {
            // Read once per AppDomain; if the "UpdateServer" key is missing this is null, and the
            // new Uri(...) in DownloadUpdatePack and CheckUpdateable throws on first use.
            updateServerUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];

            // CheckPelvoraUpdate posts to the root-relative "/api/pelvoraTenantState", so only the
            // scheme and host of this value affect the final request URL.
            pelvoraServerUrl = @"http://updates.example/api/pelvoraTenantState";
        }

        /// <summary>
        /// 获取升级包
        /// </summary>
        /// <param name="versionName"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public static string DownloadUpdatePack(string versionName, string area)
        {
            // The two outer catches turn every exception that leaves the HTTP block into a
            // MELVABEXException, so callers only see that type.
            try
            {
                //创建httpclient对象
                using (HttpClient client = new HttpClient())
                {
                    //设置基地址
                    client.BaseAddress = new Uri(updateServerUrl);

                    //设置超时时间
                    double seconds = 30;
                    // Optional appSettings override; a missing, empty or non-numeric value keeps
                    // the default of 30.
                    string streamDownload_TimeOut = System.Configuration.ConfigurationManager.AppSettings["streamDownload_TimeOut"];
                    if (!string.IsNullOrEmpty(streamDownload_TimeOut))
                    {
                        if (!double.TryParse(streamDownload_TimeOut, out seconds))
                        {
                            seconds = 30;
                        }
                    }
                    // TimeSpan.FromMinutes reads the number as minutes: the default 30 gives a
                    // 30-minute limit, and a configured "5" gives 5 minutes.
                    client.Timeout = TimeSpan.FromMinutes(seconds);


                    // Root-relative, so it resolves against the host of updateServerUrl and drops
                    // any path in the base address; it also builds the timeout messages below.
                    string downloadUrl = "/api/download";
                    try
                    {
                        //当前版本
                        Version curVer = MELVABEXAppContext.Version;

                        //发送请求下载
                        string versionNameFull = MELVABEXAppContext.GetVersionFull(versionName, area);

                        // All progress messages in this class use the Error level, so they are
                        // written even when only errors are enabled.
                        logger.Error(string.Format("请求升级包，当前版号 {0}， versionName {1}", curVer, versionNameFull));
                        // .Result blocks until the POST finishes, and a network failure or timeout
                        // surfaces as an AggregateException wrapping the real cause, which is why
                        // the catches below inspect AggregateException and its inner exception.
                        var responseMessage = client.PostAsJsonAsync(downloadUrl, new
                        {
                            AppId = "YOUR_APP_ID",
                            AppKey = "YOUR_APP_KEY",
                            SN = MELVABEXAppContext.GetSN,
                            UKey = MELVABEXAppContext.GetUKey,
                            Version = curVer.ToString(),
                            VersionName = versionNameFull
                        }).Result;


                        // Only 2xx responses are saved; any other status becomes a plain Exception
                        // that the outer catch(Exception) wraps.
                        if (responseMessage.IsSuccessStatusCode == true)
                        {
                            //获取升级包存储路径
                            string savePath = HttpContext.Current.Server.MapPath("/CRMUpdatePackage/");
                            if (!Directory.Exists(savePath))
                            {
                                Directory.CreateDirectory(savePath);
                            }

                            try
                            {
                                //接收服务器传来的文件流
                                logger.Error("接受服务器返回流");
                                // The using below disposes the body stream on every path,
                                // including when the empty-body check throws.
                                var stream = responseMessage.Content.ReadAsStreamAsync().Result;
                                using (stream)
                                {
                                    // An empty body is rejected before File.Create runs, so no
                                    // zero-byte zip is left in the folder.
                                    if (stream.Length.Equals(0))
                                    {
                                        throw new Exception("升级包下载错误，服务器返回内容为空");
                                    }
                                    int length = 0;
                                    //保存文件
                                    string fileName = Guid.NewGuid().ToString() + @".zip";
                                    // A new GUID per download keeps repeated downloads from
                                    // overwriting each other's packages.
                                    string packPath = Path.Combine(savePath, fileName);
                                    using (FileStream fs = File.Create(packPath))
                                    {
                                        Byte[] buffer = new byte[1024];
                                        // Copies in 1 KB chunks until Read returns 0 at the end of
                                        // the stream.
                                        while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            fs.Write(buffer, 0, length);
                                        }
                                    }

                                    logger.Error("升级包文件接受完成，文件大小：" + stream.Length);
                                    // Site-root virtual path, the form DecompressionPackage maps
                                    // with MapPath, e.g. "/CRMUpdatePackage/<guid>.zip".
                                    return @"/CRMUpdatePackage/" + fileName;
                                }
                            }
                            catch (System.Threading.Tasks.TaskCanceledException e)
                            {
                                logger.Error(e.Message, e);
                                logger.Error(e.InnerException.Message, e.InnerException);
                                throw new System.Threading.Tasks.TaskCanceledException("与服务器数据通讯超时，升级文件下载失败。");
                            }
                            catch (AggregateException e)
                            {
                                logger.Error(e.Message, e);
                                logger.Error(e.InnerException.Message, e.InnerException);
                                throw new System.AggregateException("与更新服务器通讯发生错误，升级文件下载失败。");
                            }

                        }
                        else
                        {
                            // A 401 uses the server's body text as the message; other statuses
                            // include both the status code and the body.
                            if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                throw new Exception(string.Format("更新服务器{0}", responseMessage.Content.ReadAsStringAsync().Result));
                            }
                            else
                            {
                                throw new Exception(string.Format("更新服务器返回{0}，{1}。", responseMessage.StatusCode, responseMessage.Content.ReadAsStringAsync().Result));
                            }
                        }
                    }
                    catch (System.Threading.Tasks.TaskCanceledException e)
                    {
                        logger.Error(e.Message, e);
                        logger.Error(e.InnerException.Message, e.InnerException);
                        throw new System.Threading.Tasks.TaskCanceledException(string.Format("请求 {0} 超时。", client.BaseAddress + downloadUrl));
                    }
                    catch (AggregateException e)
                    {
                        logger.Error(e.Message, e);
                        logger.Error(e.InnerException.Message, e.InnerException);             
                        // The new AggregateException carries no inner exception, so the outer
                        // handler finds no HttpRequestException and reports the general
                        // communication error.
                        throw new System.AggregateException(string.Format("请求 {0} 超时。", client.BaseAddress + downloadUrl));
                    }
                }
            }
            catch (AggregateException ae)
            {
                HttpRequestException he = ae.InnerException as HttpRequestException;
                // Only an HttpRequestException whose message is exactly "超时" (timeout) gets the
                // timeout text, thrown without the original; every other AggregateException keeps
                // it as the inner exception.
                if (he != null && he.Message.Equals("超时"))
                {
                    throw new MELVABEXException("更新服务器章鱼电子文件通讯超时，升级文件下载失败。", "",null);
                }

                throw new MELVABEXException("更新服务器章鱼电子文件通讯发生错误，升级文件下载失败。", "", ae);
            }
            catch (Exception e)
            {
                // Catches everything else, such as the non-success status exceptions and the
                // rethrown TaskCanceledException, and wraps it with the original as the inner
                // exception.
                logger.Error(e.Message, e);
                throw new MELVABEXException("未知错误，更新服务器章鱼电子文件通讯发生错误，升级文件下载失败。","", e);
            }
        }

        /// <summary>
        /// 解压升级包
        /// </summary>
        /// <param name="package"></param>
        public static string DecompressionPackage(string package)
        {
            // package must be a virtual path such as the one returned by DownloadUpdatePack.
            string packPath = HttpContext.Current.Server.MapPath(package);
            ZipFile zip;

            Encoding encoding;
            try
            {
                // Entry names are read as GBK; if the runtime cannot supply that encoding,
                // GetEncoding throws and UTF-8 is used instead.
                encoding = Encoding.GetEncoding("GBK");
            }
            catch
            {
                encoding = Encoding.UTF8;
            }
            // Constructed before the try, so a failure here is neither wrapped in a
            // MELVABEXException nor reaches the finally that disposes the archive.
            zip = new ZipFile(packPath, encoding);

            try
            {
                // The target folder sits beside the zip and takes its name without the extension:
                // C:\site\CRMUpdatePackage\ab12.zip extracts to C:\site\CRMUpdatePackage\ab12.
                FileInfo fi = new FileInfo(packPath);
                //提取文件到目标文件夹
                string updatePath = Path.Combine(fi.Directory.FullName, fi.Name.Replace(fi.Extension, ""));
                try
                {
                    logger.Error("解压升级包到目录 " + updatePath);
                    // Existing files in the target are overwritten without prompting, so
                    // extracting the same package twice does not fail.
                    zip.ExtractAll(updatePath, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (UnauthorizedAccessException e)
                {
                    logger.Error(e);
                    // Both handlers log the original exception but throw without it as the inner
                    // exception, so the cause appears only in the log.
                    throw new MELVABEXException("请确认程序拥有目标文件夹的写权限 " + packPath + " --> " + updatePath, "", null);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    throw new MELVABEXException("未知错误，无法解压升级包。","", null);
                }
                
                return updatePath;
            }
            finally
            {
                // Releases the archive whether extraction returned or threw.
                if (zip != null)
                    zip.Dispose();
            }
        }

        /// <summary>
        /// 执行升级
        /// </summary>
        /// <param name="packagePath"></param>
        public static void UpdateTheCRMNow(string packagePath)
        {
            // Passes the path straight to CRMUpdateTaskExecuter.Execute with no checks here.
            CRMUpdateTaskExecuter.Execute(packagePath);
        }

        /// <summary>
        /// 检查升级
        /// </summary>
        /// <param name="versionName"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public static CheckUpdateableResult CheckUpdateable(string versionName, string area)
        {
            //创建httpclient对象
            HttpClient client = new HttpClient();
            // The finally disposes the client on every path, including the MELVABEXExceptions
            // thrown inside.
            try
            {
                //设置基地址
                client.BaseAddress = new Uri(updateServerUrl);

                //获取本机版本
                Version curVer = MELVABEXAppContext.Version;
                string versionNameFull = MELVABEXAppContext.GetVersionFull(versionName, area);

                logger.Error("升级检测，versionName " + versionNameFull + "，当前版号 " + curVer.ToString());
                HttpResponseMessage response = null;
                try
                {
                    //提交请求
                    response = client.PostAsJsonAsync(@"/api/check", new { AppId = "YOUR_APP_ID", AppKey = "YOUR_APP_KEY", SN = MELVABEXAppContext.GetSN, UKey = MELVABEXAppContext.GetUKey, Version = curVer.ToString(), VersionName = versionNameFull }).Result;
                }
                catch (AggregateException ae)
                {
                    // Same mapping as in DownloadUpdatePack: only an inner HttpRequestException
                    // with the exact message "超时" gives the timeout text.
                    HttpRequestException he = ae.InnerException as HttpRequestException;
                    if (he != null && he.Message.Equals("超时"))
                    {
                        throw new MELVABEXException("更新服务器章鱼电子文件通讯超时，升级文件下载失败。", "", null);
                    }

                    throw new MELVABEXException("更新服务器章鱼电子文件通讯发生错误，升级文件下载失败。", "", ae);
                }

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        //解析返回结果
                        CheckUpdateableResult result = response.Content.ReadAsAsync<CheckUpdateableResult>().Result;

                        // Both branches return result, so callers receive a result with
                        // UpdatePackageInfo (new version), one without it, or null when the body
                        // deserializes to nothing, and must test for each.
                        if (result != null && result.UpdatePackageInfo != null)
                        {
                            logger.Error(string.Format("新版本信息：{0}，文件名：{1}", result.UpdatePackageInfo.Version, result.UpdatePackageInfo.FileName));
                            return result;
                        }
                        else
                        {
                            logger.Error("无新版本");
                            // 无新版本
                            return result;
                        }
                    }
                    catch (Exception e)
                    {
                        // The body is read again as text only for the log; the parse error is
                        // logged but not attached to the thrown exception.
                        string msg = response.Content.ReadAsStringAsync().Result;
                        logger.Error("升级检测，通讯返回结果无法转换为对象：" + e.Message, e);
                        logger.Error("升级检测，通讯返回结果：" + msg);

                        throw new MELVABEXException("升级检测，通讯返回结果错误。", "", null);
                    }
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Only 401 gets the authorization message; every other non-success status
                    // gives the generic error below.
                    logger.Error("CRM服务器授权失败：" + response.StatusCode.ToString());

                    throw new MELVABEXException("CRM服务器授权失败。", "", null);
                }
                else
                {
                    throw new MELVABEXException("升级检测通讯错误。", "", null);
                }
            }
            finally
            {
                if(client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// 检测章鱼电子文件状态
        /// </summary>
        /// <returns></returns>
        public static PelvoraUpdateState CheckPelvoraUpdate()
        {
            var client = new HttpClient();
            // Either replaced by the deserialized value or the method throws, so this default
            // instance is never returned.
            var vus = new PelvoraUpdateState();
            try
            {
                MELVABEXAppContext.log.Error("检查章鱼电子文件状态");

                client.BaseAddress = new Uri(pelvoraServerUrl);

                HttpResponseMessage response = null;
                try
                {
                    // The current client flag's SN is sent as the form field "spn"; a
                    // LicenseException in this block becomes a MELVABEXException with the same
                    // message.
                    var flage = PELVORAAnswerBase.GetCurFlage();

                    var content = new FormUrlEncodedContent(new[] 
		            { 
		                new KeyValuePair<string, string>("spn", flage.SN) 
		            });

                    // Sent as form-urlencoded content, not JSON like the two update-server calls.
                    response = client.PostAsync("/api/pelvoraTenantState", content).Result;
                }
                catch (LicenseException e)
                {
                    logger.Error("检查章鱼电子文件状态发生本地章鱼电子文件错误 ---" + e.Message);
                    throw new MELVABEXException(e.Message, "", null);
                }
                catch (AggregateException ae)
                {
                    logger.Error("检查章鱼电子文件状态发生网络错误", ae);

                    HttpRequestException he = ae.InnerException as HttpRequestException;
                    if (he != null && he.Message.Equals("超时"))
                    {
                        throw new MELVABEXException("更新服务器章鱼电子文件通讯超时，升级文件下载失败。", "", null);
                    }

                    throw new MELVABEXException("更新服务器章鱼电子文件通讯发生错误，升级文件下载失败。", "", ae);
                }

                if (response.IsSuccessStatusCode)
                {
                    string msg = response.Content.ReadAsStringAsync().Result;
                    // An empty body is rejected here; a body of "null" passes this check but
                    // deserializes to null and is caught below.
                    if (string.IsNullOrEmpty(msg))
                    {
                        throw new MELVABEXException("从章鱼电子文件服务器返回为空，请与管理员联系。", "", null);
                    }

                    // The raw response is logged before parsing, so a deserialization failure can
                    // be traced from the log.
                    MELVABEXAppContext.log.Error(msg);

                    vus = JsonConvert.DeserializeObject<PelvoraUpdateState>(msg);

                    if (vus == null)
                    {
                        throw new MELVABEXException("从章鱼电子文件服务器返回的内容序列化失败，请尽快联系章鱼电子文件管理员。", "", null);
                    }

                    return vus;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    logger.Error("CRM服务器授权失败：" + response.StatusCode.ToString());

                    throw new MELVABEXException("CRM服务器授权失败。", "", null);
                }
                else
                {
                    throw new MELVABEXException("升级检测通讯错误。", "", null);
                }
            }
            finally
            {
                if(client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// 章鱼电子文件升级后，更新本地章鱼电子文件状态
        /// </summary>
        /// <returns></returns>
        public static bool UpdateUpdateState()
        {
            // Any exception, including the MELVABEXExceptions from CheckPelvoraUpdate, turns into
            // false, so callers learn only success or failure.
            try
            {
                PelvoraUpdateState vus = CheckPelvoraUpdate();

                ClientFlage f = PELVORAAnswerBase.GetCurFlage();

                // Saves only when the local and server values differ; when they match nothing is
                // written and true is still returned.
                if (f.UpdateOfDay != vus.UpdateOfDay)
                {
                    ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory("ClientFlage");

                    f.UpdateOfDay = vus.UpdateOfDay;

                    factory.Repository.Update(f);
                    // ResetOk runs only after SubmitChange succeeds; if saving throws, the method
                    // returns false without calling it.
                    factory.Repository.SubmitChange();

                    PELVORAAnswerBase.ResetOk();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 升级成功，记录升级日志
        /// </summary>
        /// <param name="oldVersion"></param>
        public static void ReportUpdate(string oldVersion) 
        {
            string fileVerName = MELVABEXAppContext.VersionNameCh;

            Version newVersion = MELVABEXAppContext.Version;

            // Placeholders are not in argument order: {0} is oldVersion, {2} the current Version
            // and {1} the file version name, giving "old-->new, file version name".
            MELVABEXAppContext.log.Error(string.Format("升级版本成功，版本号：{0}-->{2}，文件版本：{1}",
                oldVersion, fileVerName, newVersion));

            // Logs the SN of the current client flag.
            MELVABEXAppContext.log.Error(string.Format("升级成功，剩余授权数量：{0}", PELVORAAnswerBase.GetCurFlage().SN));
        }

        /// <summary>
        /// Sends an asynchronous request to the current request URL, then deletes the package
        /// folder; it reads HttpContext.Current, so it must run inside a web request.
        /// </summary>
        public static void RestartApp() 
        {
            logger.Error(string.Format("重启程序，请求 {0}", HttpContext.Current.Request.Url));
            // BeginGetResponse returns at once, and the callback only writes a log line without
            // reading the response.
            WebRequest.Create(HttpContext.Current.Request.Url).BeginGetResponse(o => {
                logger.Error("升级失败，程序强制退出");
            }, null);
            logger.Error("已发送重启请求");

            try
            {
                DirectoryInfo info = new DirectoryInfo(HttpContext.Current.Server.MapPath("/CRMUpdatePackage"));
                var files = info.GetFiles("*.zip");
                for (int i = 0; i < files.Length; i++)
                {
                    files[i].Delete();
                }
                // Delete(true) removes the folder and everything left in it, including folders
                // that DecompressionPackage extracted.
                info.Delete(true);
                logger.Error("升级包清除完成");
            }
            catch (Exception ex)
            {
                // Cleanup failures, such as a missing folder making GetFiles throw, are logged and
                // swallowed, so this part never makes RestartApp throw.
                logger.Error("清除......出现问题", ex);
            }
        }
    }
}
