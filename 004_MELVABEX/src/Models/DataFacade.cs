using System;
using MELVABEX.Utils;
using NHibernate;

namespace MELVABEX.Models
{
    /// <summary>
    /// Loading and saving of single records through the request's NHibernate session, and the project's result
    /// around them (KnowledgeController.FormJson's forms and saves).
    /// </summary>
    public static class DataFacade
    {
        /// <summary>The request's session of the application's session factory.</summary>
        public static ISession CurrentSession
        {
            get { return ((ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory")).GetCurrentSession(); }
        }

        public static T GetById<T>(long id)
        {
            return GetById<T>(id, CurrentSession);
        }

        public static T GetById<T>(long id, ISession session)
        {
            return session.Get<T>(id);
        }

        /// <summary>The record of the id given as text; none when the text is no number.</summary>
        public static T GetById<T>(string id, ISession session)
        {
            long key;
            return long.TryParse(id, out key) ? session.Get<T>(key) : default(T);
        }

        /// <summary>The record of the id as the answer's data, written through the given property handler; no record, no success.</summary>
        public static SysActionResult ToJsonResult<T>(string id, ISession session, Action<ParsePropEventArgs> onParseProp)
        {
            var entity = GetById<T>(id, session ?? CurrentSession);
            var ret = new SysActionResult { Result = entity != null, Data = entity };
            if (onParseProp != null) ret.OnParseProp += (sender, args) => onParseProp(args);
            return ret;
        }

        /// <summary>Saves the record and writes it at once; the answer carries it.</summary>
        public static SysActionResult DoPersistent(object model, ISession session)
        {
            session.SaveOrUpdate(model);
            session.Flush();
            return new SysActionResult { Result = true, Data = model };
        }

        public static SysActionResult PersistentSuccess(string message)
        {
            return new SysActionResult { Result = true, Message = message };
        }
    }
}
