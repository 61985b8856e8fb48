/*
 * Adds extra fields to the JSON object carried by a property-parsed event. For a "Box" value
 * holding a User, it nests the user's full name and id under the property name. For
 * "Manufacturer", it looks the value up among the Type_Of_Corp dictionary entries and writes that
 * entry's Data, or an empty string, under "Data".
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Spring.Context;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
  public partial class ProductController : BaseController
  {
    #region 事件|Events

    /// <summary>
    /// 属性已经被解析了的事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void PropertyHasBeenParsed(object sender,ParsePropEventArgs e)
    {
      if (e.PropName == "Box")
      {
        if (e.Val != null && e.Val.ToString() != "")
        {
          var user = e.Val as User;
          if (user != null)
          {
            var modifyer = new JObject();
            modifyer.Add("Modifyer", user.FullName);
            modifyer.Add("MemberId", user.Id);
            e.JObject.Add(e.PropName, modifyer);
          }
          // Handled is set for any non-empty value, even one that is not a User and so adds
          // nothing.
          e.Handled = true;
        }
      }

      if (e.PropName == "Manufacturer")
      {
        var data = "";
        if (e.Val != null)
        {
          var types = GetDictionaryList(MELVABEX.DictType.Type_Of_Corp, MELVABEXAppContext.GetQueryFactory());
          var model = types.Find(d => d.Id.Equals(e.Val));
          if (model != null)
            data = (string)model.Data;
        }
        e.JObject.Add("Data", data);
      }

    }
    #endregion
  }
} 
