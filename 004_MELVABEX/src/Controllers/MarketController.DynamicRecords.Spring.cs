// What MarketController.DynamicRecords calls: its Spring context (the request's NHibernate session as "session"), the removal of a "Name(id)" record and HelpTools.
using System;
using System.Text.RegularExpressions;
using NHibernate;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using Spring.Context;
using Spring.Context.Support;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        private class SessionContext : IApplicationContext
        {
            public object GetObject(string name)
            {
                return name == "session" ? CurrentSession() : ContextRegistry.GetContext().GetObject(name);
            }

            public bool ContainsObject(string name)
            {
                return name == "session" || ContextRegistry.GetContext().ContainsObject(name);
            }
        }

        private static ISession CurrentSession()
        {
            return ((Brivenex.QDF.IDAL.Repository)MELVABEXAppContext.GetQueryFactory().NRepository).SessionFactory.GetCurrentSession();
        }

        private IApplicationContext LoadSpring()
        {
            return new SessionContext();
        }

        private void ReduceSpringDataEntity(object data, string url)
        {
            var match = Regex.Match(url, @"^(\w+)\((\d+)\)$");
            var session = CurrentSession();
            var entity = session.Get("MELVABEX.Models.Entity." + match.Groups[1].Value, long.Parse(match.Groups[2].Value));
            if (entity != null)
            {
                session.Delete(entity);
                session.Flush();
            }
        }

        private static class HelpTools
        {
            public static DateTime GetUpTime(DateTime time)
            {
                return time.Date.AddDays(1);
            }

            public static DateTime GetNextTime(DateTime time)
            {
                return time.Date.AddDays(1);
            }

            public static string GetTime()
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            public static JArray GetJArray(string text)
            {
                return string.IsNullOrEmpty(text) ? null : JArray.Parse(text);
            }
        }
    }
}
