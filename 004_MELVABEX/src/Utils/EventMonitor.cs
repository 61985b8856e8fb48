// The parse handlers OfficeController.GoodsStockQuery binds to entity types for the request's next result, and the record power tokens it asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    public class EventMonitor
    {
        private readonly List<Action<SysActionResult>> bindings = new List<Action<SysActionResult>>();
        private Type bound;

        public static EventMonitor Instance()
        {
            var items = HttpContext.Current.Items;
            var monitor = items[typeof(EventMonitor)] as EventMonitor;
            if (monitor == null) items[typeof(EventMonitor)] = monitor = new EventMonitor();
            return monitor;
        }

        public EventMonitor Bind(Type type)
        {
            bound = type;
            return this;
        }

        public EventMonitor Bind(Type type, EventHandler<ParseEntityEventArgs> handler)
        {
            return Bind(type).OnParseEntity(handler);
        }

        public EventMonitor OnParseEntity(EventHandler<ParseEntityEventArgs> handler)
        {
            var type = bound;
            bindings.Add(ret => ret.OnParseEntity += (sender, e) => { if (Is(e.Entity, type)) handler(sender, e); });
            return this;
        }

        public EventMonitor OnParseProp(EventHandler<ParsePropEventArgs> handler)
        {
            var type = bound;
            bindings.Add(ret => ret.OnParseProp += (sender, e) => { if (Is(e.Entity, type)) handler(sender, e); });
            return this;
        }

        public void ApplyTo(SysActionResult ret)
        {
            bindings.ForEach(bind => bind(ret));
            bindings.Clear();
        }

        private static bool Is(object entity, Type type)
        {
            return entity != null && type.IsAssignableFrom(NHibernate.NHibernateUtil.GetClass(entity));
        }
    }

    public enum Permission
    {
        Purchase,
        GoodsManage
    }

    public static class AccountInfoUtil
    {
        public static string GetPowerToken(long id)
        {
            throw new NotSupportedException();
        }

        public static string GetPowerToken(long id, Permission permission)
        {
            throw new NotSupportedException();
        }

        public static IQueryable<T> FindPowerToken<T>(this User user, Func<HqlQuery<T, PowerQuery<T>>, IHqlJuncQ<PowerQuery<T>>> spec)
        {
            throw new NotSupportedException();
        }
    }

    public class PowerQuery<T> : HqlQuery<T, PowerQuery<T>>
    {
    }
}
