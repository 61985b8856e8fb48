using System;
using System.IO;
using System.Text;
using System.Web;

namespace MELVABEX.Utility
{
    /// <summary>
    /// Wraps one posted file: the constructor only stores settings, and StatrUpFile validates and
    /// saves the file, after which the read-only properties report the outcome; before that call
    /// they are null or zero.
    /// </summary>
    public class UploadFile
    {
        //上傳資料夾 
        public const string SavePath = "/Upload/";

        /// <summary>
        /// 上傳的檔案
        /// </summary>
        private HttpPostedFileBase _HttpPostedFile;

        /// <summary>
        /// 檔案要存放的位置
        /// </summary>
        private string _InPath;

        /// <summary>
        /// 允許上傳的檔案格式
        /// </summary>
        private string _UpType;

        /// <summary>
        /// 允許抑傳
        /// </summary>
        private bool _IsBool;

        /// <summary>
        /// 檔案上傳所在的位置
        /// </summary>
        private string _UploadPath;

        /// <summary>
        /// 消息
        /// </summary>
        private string _Message;

        /// <summary>
        /// 允許上穿最大檔案大小位元組
        /// </summary>
        private decimal _UpSize;

        /// <summary>
        /// 允許上穿最大檔案大小單距(M)
        /// </summary>
        private decimal _UpSizeMb;

        /// <summary>
        /// 上傳檔案原始的檔名
        /// </summary>
        private string _FileName;

        /// <summary>
        /// 檔案的大小
        /// </summary>
        private long _FileSize;

        /// <summary>
        /// 檔案的類型
        /// </summary>
        private string _FileType;

        /// <summary>
        /// 最終生成啊名字
        /// </summary>
        private string _FinalName;


        public string UploadPath
        {
            get { return _UploadPath; }
        }

        public string FinalName
        {
            get { return _FinalName; }
        }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message
        {
            get { return _Message; }
        }

        /// <summary>
        /// 檔案原始的名字
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
        }



        /// <summary>
        /// 檔案類型
        /// </summary>
        public string FileType
        {
            get { return _FileType; }
        }

        /// <summary>
        /// 檔案的大小
        /// </summary>
        public long FileSize
        {
            get { return _FileSize; }
        }

        public UploadFile(HttpPostedFileBase PostFile, string isPath, string upType, decimal upSizeMb)
        {
            _UpType = upType;
            _UpSizeMb = upSizeMb;
            // The megabyte limit becomes bytes here, so an upSizeMb of 2 gives 2 * 1024 * 1024 =
            // 2097152 bytes.
            _UpSize = upSizeMb*1024*1024;
            _HttpPostedFile = PostFile;
            // The stored path is joined to the date folder by plain concatenation, so it needs a
            // trailing separator.
            _InPath = isPath;
        }

        /// <summary>
        /// 由GUID獲取隨機檔名
        /// </summary>
        /// <returns></returns>
        private string getGuidString()
        {
            // The uppercase GUID becomes the stored file name, so two uploads on the same day do
            // not overwrite each other.
            return Guid.NewGuid().ToString().ToUpper();
        }

        /// <summary>
        ///  根據檔案名獲得檔案的副檔名
        /// </summary>
        /// <param name="file">根據檔案名</param>
        /// <returns></returns>
        private string getExtension(string file)
        {
            string UploadPath = Path.GetExtension(_HttpPostedFile.FileName);
            // Path.GetExtension returns the extension with its dot, for example ".JPG", and the
            // text after the last dot is lowercased to "jpg"; a name with no extension yields an
            // empty string, because LastIndexOf returns -1 and Substring then starts at 0.
            return (UploadPath.Substring(UploadPath.LastIndexOf(".") + 1)).ToLower();
        }

        private string getName(string file)
        {
            // Keeps only the text after the last backslash and lowercases it, so
            // "C:\docs\Photo.JPG" becomes "photo.jpg".
            return (file.Substring(file.LastIndexOf("\\") + 1)).ToLower();
        }

        /// <summary>
        /// 獲取上穿類型是否符合
        /// </summary>
        /// <param name="array">允許上穿的類型</param>
        /// <param name="type">上穿檔案的副檔名</param>
        /// <returns></returns>
        private bool hasType(string[] array, string type)
        {
            bool value = false;
            string item;
            string[] list = array;
            for (int i = 0; i < list.Length; i++)
            {
                item = list[i];
                // The comparison is exact and case-sensitive, and the extension is already
                // lowercase, so allowed types must be lowercase with no spaces: "jpg, png" splits
                // into " png", which never matches.
                if (type == item)
                {
                    value = true;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// 獲取系統的當前目錄
        /// 格式:年月日
        /// </summary>
        /// <returns></returns>
        private string getDateString()
        {
            StringBuilder datestr = new StringBuilder();
            datestr.Append(DateTime.Now.Year);
            datestr.Append("\\");
            datestr.Append(DateTime.Now.Month);
            datestr.Append("\\");
            datestr.Append(DateTime.Now.Day);
            datestr.Append("\\");
            // Month and day are not zero-padded, so month 3 and day 5 appear as 3 and 5, not 03
            // and 05; the trailing backslash lets a file name be appended directly.
            return datestr.ToString();
        }

        /// <summary>
        /// 開始上傳
        /// </summary>
        /// <returns></returns>
        public bool StatrUpFile()
        {
            string extensionFile = getExtension(_HttpPostedFile.FileName);
            _FileType = getExtension(_HttpPostedFile.FileName);
            _FileSize = _HttpPostedFile.ContentLength;
            _FileName = getName(_HttpPostedFile.FileName);

            // Splits the allowed-type list on commas only; spaces are not trimmed.
            string[] UpType = _UpType.Split(',');
            _IsBool = hasType(UpType, extensionFile);

            if (string.IsNullOrEmpty(_HttpPostedFile.FileName))
            {
                _Message = "文件路徑為空!";
                return false;
            }

            // The comparison is strict, so a file exactly at the limit is rejected as too large.
            if (decimal.Parse(_HttpPostedFile.ContentLength.ToString()) < _UpSize)
            {
                if (_IsBool == true)
                {
                    try
                    {
                        string rnd, fileFullName, datestr;
                        datestr = getDateString();
                        rnd = getGuidString();

                        string path = _InPath + datestr;
                        if (!Directory.Exists(path))
                        {
                            // CreateDirectory also creates any missing year or month folders above
                            // the day folder.
                            Directory.CreateDirectory(path);
                        }
                        fileFullName = string.Format("{0}.{1}", rnd, extensionFile);
                        // FinalName is assigned before SaveAs, so if saving throws, FinalName is
                        // set while UploadPath stays unset.
                        _FinalName = fileFullName;

                        _HttpPostedFile.SaveAs(path + fileFullName);
                        // UploadPath holds only the date folders plus the GUID name, relative to
                        // the stored path and not a full disk path.
                        _UploadPath = datestr + fileFullName;
                    }
                    catch (Exception ex)
                    {
                        // Failures from creating the folder or saving the file come back as false,
                        // with the exception text in Message.
                        _Message = ex.Message;
                        return false;
                    }
                    return true;
                }
                else
                {
                    _Message = "抑傳的檔類型為:" + _UpType + "!檔名稱為:";
                    return false;
                }
            }
            else
            {
               
                _Message = "檔案過大!" + "最大檔案為" + _UpSizeMb + "!S檔名稱為:";
                return false;
            }
        }
    }
}
