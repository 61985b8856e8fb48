/*
 * Model binder that starts binding from the identity returned by
 * MELVABEXSessionManager.Identity(null), creating an empty MemberShip only when that call returns
 * null.
 */
using System;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Utils
{
    public class MELVABEXMemberShipBinder: DefaultModelBinder
    {
        protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, Type modelType)
        {
            MemberShip context = MELVABEXSessionManager.Identity(null);
            return context ?? new MemberShip();
        }
    }
}
