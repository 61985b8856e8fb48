// What OfficeController.GoodsStockQuery's actions call on the controller: a reply built from an object's members and the goods its action adds, written with the request's bound handlers.
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        private class EventResult : SysActionResult
        {
            public object Goods { get; set; }
        }

        private class EventContentResult : ContentResult
        {
            public SysActionResult Inner;

            public override void ExecuteResult(ControllerContext context)
            {
                Inner.ExecuteResult(context);
            }
        }

        private EventResult BindEvent(object reply, Action<EventResult> fill)
        {
            var data = new Dictionary<string, object>();
            var entries = reply as IDictionary<string, string>;
            if (entries != null)
                foreach (var entry in entries) data[entry.Key] = entry.Value;
            else if (reply != null && reply.GetType().Name.Contains("AnonymousType"))
                foreach (var prop in reply.GetType().GetProperties()) data[prop.Name] = prop.GetValue(reply, null);
            var ret = new EventResult { Result = true, Data = data };
            fill(ret);
            if (ret.Goods != null) data["Goods"] = ret.Goods;
            EventMonitor.Instance().ApplyTo(ret);
            return ret;
        }

        private ContentResult Json(EventResult ret)
        {
            return new EventContentResult { Inner = ret };
        }
    }
}
