/*
 * Defines the client device kinds and the minimum app version constants for each mobile platform.
 * Each platform pairs an integer code with a display string.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.IDAL;
using Spring.Context;
using MELVABEX.Utils;


namespace MELVABEX.Controllers
{
    public enum ClientModelType
    {
        BS,
        Android,
        IOS,
        Windows,
    }

    public struct MinVerion
    {
        public struct Android
        {
            /// <summary>
            /// Keep both values in step: 24 is the last part of 1.0.24.
            /// </summary>
            public const int VersionCode = 24;
            public const string Version = "1.0.24";
        }

        public struct Ios
        {
            public const int VersionCode = 0;
            public const string Version = "1.0.0";
        }
    }
}
