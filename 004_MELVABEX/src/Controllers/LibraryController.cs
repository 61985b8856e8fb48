using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// Keeps one kind of library record (T, keyed by K): saves a submitted record and deletes one by id.
    /// A derived controller adds its own steps through BeforeSave and AfterDel.
    /// </summary>
    public abstract class LibraryController<T, K> : BaseController where T : Basic<K>
    {
        /// <summary>The member the current request runs for.</summary>
        protected MemberShip memberShip;

        [HttpPost]
        public virtual ActionResult Save(T model, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            this.memberShip = memberShip;
            bool check = true;
            if (!BeforeSave(factory, model, ref check))
                return ToJson(false, "", "500");
            if (check && !ModelState.IsValid)
                return ToJson(false, string.Join(";", ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)), "400");
            if (IsNew(model))
                factory.Repository.Save(model, null, "");
            else
                factory.Repository.Update(model, "", null);
            factory.Repository.SubmitChange();
            return ToJson(true, "", "200", new { model.Id });
        }

        public virtual ActionResult Del(K id, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            this.memberShip = memberShip;
            var m = factory.Create<T>(false).FirstOrDefault(p => p.Id.Equals(id));
            if (m == null)
                return ToJson(false, "", "404");
            var done = AfterDel(factory, m);
            factory.Repository.SubmitChange();
            return ToJson(done, "", done ? "200" : "500");
        }

        protected virtual bool BeforeSave(ICBCRMQueryFactory factory, T model, ref bool check)
        {
            return true;
        }

        protected virtual bool AfterDel(ICBCRMQueryFactory factory, T m)
        {
            return true;
        }

        private static bool IsNew(T model)
        {
            return model.Id == null || model.Id.Equals(default(K));
        }
    }
}
