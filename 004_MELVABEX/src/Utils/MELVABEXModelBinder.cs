using System;
using System.Web.Mvc;
using System.Web.Routing;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using Spring.Context;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utils
{
    public class MELVABEXModelBinder : DefaultModelBinder
    {
        #region Fields

        private static readonly Regex LISTREG = new Regex(@"\[\s*(\d*)\s*\]", RegexOptions.Compiled);

        #endregion //Fields

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void BindProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor.Name.Equals("BoolProperty") || propertyDescriptor.Name.Equals("UintProperty")) return;
            if (propertyDescriptor.Name.Equals("NewPsw")) return;
            base.BindProperty(controllerContext, bindingContext, propertyDescriptor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            object o = base.BindModel(controllerContext, bindingContext);
            return o;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object GetPropertyValue(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, IModelBinder propertyBinder)
        {
            return base.GetPropertyValue(controllerContext, bindingContext, propertyDescriptor, propertyBinder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SetProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, object value)
        {
            if (propertyDescriptor.Name.Equals("UintProperty")) return;
            if (propertyDescriptor.Name.Equals("BoolProperty"))
            {
                if (value == null) return;
                if (string.IsNullOrEmpty(value.ToString())) return;
            }
            base.SetProperty(controllerContext, bindingContext, propertyDescriptor, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetEvents(IEnumerable<Models.Entity.Basic<long>> source, IApplicationContext app)
        {
            if (Utility.Common.MELVABEXConfigurationManager.GetEvents())
            {
                string s = "domainEvents";
                IDomainEvents eves = null;
                if (app.ContainsObject(s))
                {
                    eves = app.GetObject(s) as IDomainEvents;
                    if (eves != null)
                    {
                        foreach (var item in source)
                        {
                            item.SaveBefore += eves.SaveBefore;
                            item.SaveAfter += eves.SaveAfter;
                            item.UpdateBefore += eves.UpdateBefore;
                            item.UpdateAfter += eves.UpdateAfter;
                            item.MoveToRecycleBinBefore += eves.MoveToRecycleBinBefore;
                            item.MoveToRecycleBinAfter += eves.MoveToRecycleBinAfter;
                            item.DelBefore += eves.DelBefore;
                            item.DelAfter += eves.DelAfter;
                        }
                    }
                }
            }
        }

        #endregion //Methods

    }
}
namespace MELVABEX.Utils
{
    /// <summary>
    /// 自己实现一个IObjectPostProcessor用来解密数据库连接参数
    /// </summary>
    public class MELVABEXObjectFactoryPostProcessor : Spring.Objects.Factory.Config.IObjectPostProcessor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object PostProcessAfterInitialization(object instance, string objectName)
        {
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object PostProcessBeforeInitialization(object instance, string name)
        {
            if (name.Equals("DbProviderFactory"))
            {
                var dbfactory = instance as Spring.Data.Common.DbProviderFactoryObject;
                if (dbfactory != null)
                {
                    var str = dbfactory.ConnectionString;
                    str = (string)MELVABEX.Utility.Cryptography.DESCrypto.DESDecrypt(str, "promise", "promise");
                    dbfactory.ConnectionString = str;
                }
            }
            return instance;
        }
    }
}
