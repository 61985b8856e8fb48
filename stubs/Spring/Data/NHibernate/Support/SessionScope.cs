// Stands in for Spring.NET's SessionScope (Spring.Data.NHibernate, Spring.Data.NHibernate.Support):
// opens an NHibernate session, binds it as the current session of its factory for the current
// request (or thread) and closes it again. Its open state is kept per request/thread as in
// Spring, so one SessionScope object may serve several threads. A scope opened while a session
// of the same factory is already bound takes part in that session and leaves it open on Close.
using System;
using NHibernate;
using NHibernate.Context;
using Spring.Threading;

namespace Spring.Data.NHibernate.Support
{
    public class SessionScope : IDisposable
    {
        private readonly string _stateKey = "Spring.Data.NHibernate.SessionScope." + Guid.NewGuid();
        private readonly ISessionFactory _sessionFactory;

        public SessionScope(ISessionFactory sessionFactory, bool open)
        {
            _sessionFactory = sessionFactory;
            if (open)
            {
                Open();
            }
        }

        public bool IsOpen
        {
            get { return LogicalThreadContext.GetData(_stateKey) != null; }
        }

        public void Open()
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("This scope is already open.");
            }
            ISession session = null;
            if (!CurrentSessionContext.HasBind(_sessionFactory))
            {
                session = _sessionFactory.OpenSession();
                CurrentSessionContext.Bind(session);
            }
            // Participating scopes store the session factory itself: they own no session.
            LogicalThreadContext.SetData(_stateKey, (object)session ?? _sessionFactory);
        }

        public void Close()
        {
            var session = LogicalThreadContext.GetData(_stateKey) as ISession;
            LogicalThreadContext.FreeNamedDataSlot(_stateKey);
            if (session != null)
            {
                CurrentSessionContext.Unbind(_sessionFactory);
                session.Close();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
