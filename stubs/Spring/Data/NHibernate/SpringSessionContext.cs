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
        }

        protected override IDictionary GetMap()
        {
            return (IDictionary)LogicalThreadContext.GetData(SessionMapKey);
        }

        protected override void SetMap(IDictionary value)
        {
            LogicalThreadContext.SetData(SessionMapKey, value);
        }
    }
}
