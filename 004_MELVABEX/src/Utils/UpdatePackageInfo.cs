/*
 * Plain data holders for an update package, the result of checking whether a client may update,
 * and a scheduled update-push state. Each class keeps private fields behind get/set properties
 * with no checks, so any value, null included, is stored as given. Only UpdatePackageInfo is
 * marked Serializable; the other two classes carry no such attribute. CheckUpdateableResult holds
 * its UpdatePackageInfo by reference, so assigning a package shares that object rather than
 * copying it.
 */
using System;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 更新的文件包的信息
    /// </summary>
    [Serializable]
    public class UpdatePackageInfo
    {
        /// <summary>
        /// Version is a reference type, so this stays null until the setter is called.
        /// </summary>
        private Version _version;
        private string _description;   //描述

        /// <summary>
        /// Compared with Version in ToString output only; nothing here checks that it is lower than
        /// the package version.
        /// </summary>
        private Version _applyversion;  //可更新的版本
        private string _FileName;   //文件名

        private string _assembly;  //文件信息

        /// <summary>
        /// 更新包版本
        /// </summary>
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// 描述信息
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// 可以应用该业的客户端版本
        /// </summary>
        public Version ApplyVersion
        {
            get { return _applyversion; }
            set { _applyversion = value; }
        }

        /// <summary>
        /// 文件包名称
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        /// <summary>
        /// 更新包中文件信息
        /// </summary>
        public string Assembly
        {
            get { return _assembly; }
            set { _assembly = value; }
        }

        public override string ToString()
        {
            // String concatenation turns a null Version into an empty string, so an unset field
            // leaves its label followed by nothing. For example, Version 2.1 and ApplyVersion 2.0
            // give "更新包:2.1 能够应用到的客户端版本:2.0".
            return "更新包:" + this._version + " 能够应用到的客户端版本:" + this._applyversion;
        }
    }

    /// <summary>
    /// 检测客户端是否可以更新情况类
    /// </summary>
    public class CheckUpdateableResult
    { 

        /// <summary>
        /// Defaults to false, so a new result reports that no update is possible until the caller
        /// sets it.
        /// </summary>
        private bool _isupdate;
        /// <summary>
        /// 是否通状态
        /// </summary>
        private string _checkstatus;
        /// <summary>
        /// Null until assigned, including on a result where no update is allowed.
        /// </summary>
        private UpdatePackageInfo _updatepackage;

        
         /// <summary>
        /// 是否能够更新
        /// </summary>
        public bool IsUpdateEbale
        {
            get { return this._isupdate; }
            set { this._isupdate = value; }
        }

        /// <summary>
        /// Reads and writes _checkstatus; the property name and the field name differ.
        /// </summary>
        public string CheckUserStatus
        {
            get { return this._checkstatus; }
            set { this._checkstatus = value; }
        }

        public UpdatePackageInfo UpdatePackageInfo
        {
            get { return this._updatepackage; }
            set { this._updatepackage = value; }
        }

    }



    /// <summary>
    /// Every field is null or false by default, so a fresh instance reports no scheduled push and
    /// no window.
    /// </summary>
    public class PelvoraUpdateState
    {
        /// <summary>
        /// 当前学校是否开启计划性更新推送
        /// </summary>
        private bool _isupdateable;

        /// <summary>
        /// 当前学校开启推送的工作日
        /// </summary>
        private int? _updateofday;

        /// <summary>
        /// 学校当前时间段内开启推送直到
        /// </summary>
        private DateTime? _updatelimit;

        /// <summary>
        /// 提供/查询是最新版本/最高更新版本/手工指定版本
        /// </summary>
        private string _versiontype;

        /// <summary>
        /// 最高更新/最新版本的名称
        /// </summary>
        private string _versionname;

        /// <summary>
        /// 更新的区域
        /// 为当前用户的上级领导
        /// </summary>
        private string _updatearea;

        /// <summary>
        /// 更新的通道
        /// </summary>
        private string _updatechannel;

        /// <summary>
        /// Free text with no fixed format; null until set.
        /// </summary>
        private string _message;


        /// <summary>
        /// 当前学校是否开启计划性更新推送
        /// </summary>
        public bool IsUpdateEbale
        {
            get { return _isupdateable; }
            set { _isupdateable = value; }
        }

        /// <summary>
        /// 当前学校开启推送的工作日
        /// </summary>
        public int? UpdateOfDay
        {
            // Nullable, so null ("no weekday given") is kept separate from any numeric day value.
            get { return _updateofday; }
            set { _updateofday = value; }
        }

        /// <summary>
        /// 学校当前时间段内开启推送直到
        /// </summary>
        public DateTime? UpdateLimit
        {
            // Nullable, so null means no end time has been set; nothing here compares it with the
            // current time.
            get { return _updatelimit; }
            set { _updatelimit = value; }
        }
        /// <summary>
        /// 提供/查询是最新版本/最高更新版本/手工指定版本
        /// </summary>
        public string VersionType
        {
            get { return _versiontype; }
            set { _versiontype = value; }
        }

        /// <summary>
        /// 最高更新/最新版本的名称
        /// </summary>
        public string VersionName
        {
            get { return _versionname; }
            set { _versionname = value; }
        }
        /// <summary>
        /// 更新的区域
        /// 为当前用户的上级领导
        /// </summary>
        public string UpdateArea
        {
            get { return _updatearea; }
            set { _updatearea = value; }
        }
        /// <summary>
        /// 更新的通道
        /// </summary>
        public string UpdateChannel
        {
            get { return _updatechannel; }
            set { _updatechannel = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
