using Brivenex.QDF.IDAL;
using Common.Logging;
using System;
using Brivenex.QDF.Core;
using Spring.Objects.Factory;
using MELVABEX.Utility;
using System.Web.Configuration;

namespace MELVABEX.Utils
{
    // The event that each service watchdog will raise, containing information needed
    // by the singleton service to perform its job.
    public class BackgroundServicesArgs : EventArgs
    {
        private Brivenex.QDF.IDAL.ITranRepository _repository;
        private ICBCRMQueryFactory _queryFactory;

        // Number of runs, for monitoring purposes.
        private int _runcount;

        // Sets or gets the repository instance that will be passed to the
        // singleton service as an event parameter.
        public Brivenex.QDF.IDAL.ITranRepository Repository
        {
            get { return _repository; }
            set { _repository = value; }
        }

        /// <summary>
        /// Query factory handed to the service with each event; null until the raiser assigns it,
        /// since the constructor sets nothing.
        /// </summary>
        public ICBCRMQueryFactory QueryFactory
        {
            get { return _queryFactory; }
            set { _queryFactory = value; }
        }

        /// <summary>
        /// Starts at zero on each new args object; only the raiser sets it, nothing here increments
        /// it.
        /// </summary>
        public int RunCount
        {
            get { return _runcount; }
            set { _runcount = value; }
        }
    }
}
