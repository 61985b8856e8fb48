// Stands in for Spring.NET's SpringSessionContext (Spring.Data.NHibernate): the NHibernate
// current-session context that makes ISessionFactory.GetCurrentSession() return the session a
// SessionScope bound to the current request (or thread). LocalSessionFactoryObject sets it as
// current_session_context_class.
using System.Collections;
using NHibernate.Context;
using NHibernate.Engine;
using Spring.Threading;

namespace Spring.Data.NHibernate
{
    public class SpringSessionContext : MapBasedSessionContext
    {
        private const string SessionMapKey = "Spring.Data.NHibernate.SessionMap";

        public SpringSessionContext(ISessionFactoryImplementor factory)
            : base(factory)
        {
            _factory = factory;
        }

        private readonly ISessionFactoryImplementor _factory;

        /// <summary>
        /// A thread that a request starts (it carries the request's logical call context) gets a
        /// session of its own of the same factory: a session serves one thread at a time.
        /// </summary>
        public override global::NHibernate.ISession CurrentSession()
        {
            var owner = System.Runtime.Remoting.Messaging.CallContext.LogicalGetData(SessionMapKey);
            if (Session == null && System.Web.HttpContext.Current == null && owner != null && (int)owner != System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                Session = _factory.OpenSession();
            }
            return base.CurrentSession();
        }

        protected override IDictionary GetMap()
        {
            return (IDictionary)LogicalThreadContext.GetData(SessionMapKey);
        }

        protected override void SetMap(IDictionary value)
        {
            LogicalThreadContext.SetData(SessionMapKey, value);
            if (System.Web.HttpContext.Current != null)
            {
                System.Runtime.Remoting.Messaging.CallContext.LogicalSetData(SessionMapKey, System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }
    }
}
