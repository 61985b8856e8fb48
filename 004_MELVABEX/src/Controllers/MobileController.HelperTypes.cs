/*
 * Declares helper types: a comparer that treats two user tracks as the same point when longitude
 * and latitude match, a per-month royalty record, and a generic ranked entry whose value type the
 * caller picks.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using System.Collections;
using Spring.Data.NHibernate;
using MELVABEX.Utils;

using NHibernate.Criterion;
using System.Linq.Expressions;
using NHibernate;
using Newtonsoft.Json.Linq;
using MELVABEX.Utility;
using System.Transactions;
using System.Runtime.Serialization.Json;
using System.IO.Compression;
using Ionic.Zip;



namespace MELVABEX.Controllers
{
    public partial class MobileController:BaseController
    {
    }

    class UserTrackComparer : IEqualityComparer<UserTrack>
    {
        #region IEqualityComparer<UserTrack> Members

        public  bool Equals(UserTrack x, UserTrack y)
        {
            // The same reference, including both null, counts as equal before any property is
            // read.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }
            // Exactly one null is unequal, which also keeps the coordinate reads below from
            // touching null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }
            return x.Lng == y.Lng && x.Lat == y.Lat;
        }

        public  int GetHashCode(UserTrack model)
        {
            if (Object.ReferenceEquals(model, null))
            {
                return 0;
            }

            // Equal coordinates always give equal hashes, as Equals needs; e.g. Lng 120.5, Lat
            // 30.2 gives 550323.5 + 197598.6 = 747922.1, truncated to 747922.
            return (int)(model.Lng * 4567 +model.Lat * 6543);
        }

        #endregion
    }

    #region 提成

    class RoyaltyModel
    {
        public int year { get; set; }

        public int month { get; set; }

        public decimal royaltyMoney { get; set; }

        public decimal percent { get; set; }
    }

    #endregion

    #region 通用模型
    class RandModel<T>
    {
        
        public Int64 uid { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string fullName { get; set; }

        public string groupName { get; set; }

        public Int64 rank { get; set; }

        public T value { get; set; }
    }

    #endregion
}
