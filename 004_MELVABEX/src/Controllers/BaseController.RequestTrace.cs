/*
 * Builds plain-text request trace records and writes them to a file in batches, with small static
 * helpers that test exception types and read customer fields from untyped objects. TraceRequest is
 * the producer: it joins one record and adds it to BlockingQueue, which the Add and
 * GetConsumingEnumerable calls mark as a blocking collection. WriteTimeWatchQueue is the consumer:
 * it drains that collection and appends batches to TIMEWATCHPATH, so it must run alongside the
 * producers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Common.Logging;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class BaseController : Controller
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TraceRequest(object state) {
            try {
                // The state is bound at runtime and must expose FullName, InputStream and Url; if
                // a member is missing, the call throws, and with no catch here the exception
                // leaves the method.
                dynamic s = state;
                List<string> strings = new List<string>(200);
                strings.Add("");
                strings.Add(s.FullName);
                strings.Add(Environment.NewLine);
                if (s.InputStream != null && s.InputStream.CanRead) {
                    using (StreamReader inputStream = new StreamReader(s.InputStream)) {
                        // A failed body read is swallowed, so the record is still queued without
                        // the body.
                        try { strings.Add((inputStream.ReadToEnd())); } catch { };

                    }
                }
                strings.Add("URL: ");
                strings.Add(s.Url.ToString());
                strings.Add("");
                strings.Add(Environment.NewLine);

                strings.Add("Time: ");
                // Seven fractional digits give sub-millisecond ordering between records.
                strings.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                strings.Add(Environment.NewLine);
                BlockingQueue.Add(string.Join(string.Empty, strings));
            } finally {
                state = null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsAny(object x) {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsNotImplementedException(object f) {
            // Exact type match: an ArgumentNullException passed to IsArgumentException returns
            // false, as would any subclass here.
            return f.GetType().Equals(typeof(NotImplementedException));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsArgumentException(object f) {
            return f.GetType().Equals(typeof(ArgumentException));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsNonSerializableObject(object p) {
            // For example, int is primitive and string is serializable, so both give false.
            return !p.GetType().IsPrimitive && !p.GetType().IsSerializable;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void LogFaultedTask(object t) {
            Task task = (Task)t;
            if (task.IsFaulted == true) {
                MELVABEX.Utils.MELVABEXAppContext.log.Error(task.Exception);
                // Returning true marks every inner exception as handled, so Handle does not
                // rethrow after logging.
                task.Exception.Handle(x => true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WriteTimeWatchQueue() {
            int i = 0;
            ConcurrentQueue<string> messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // This loop blocks while the queue is empty. The counter makes the first batch six
            // lines (flush at i=5, then i becomes 1) and each later batch five. Lines are only
            // written when a batch completes.
            foreach (string msg in BlockingQueue.GetConsumingEnumerable()) {
                messages.Enqueue(msg);
                if (i >= 5) {
                    i = 0;
                    System.IO.File.AppendAllLines(MELVABEXAppContext.TIMEWATCHPATH, messages);
                    messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
                }
                i++;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool HandleException(object x) {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static long GetCustomerOwner(object c) {
            // Reading Value on a null Owner throws InvalidOperationException.
            return ((Customer)c).Owner.Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DateTime? GetCustomerOwnerTime(object customer) {
            return ((Customer)customer).OwnerTime;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int? GetCustomerState(object customer) {
            return ((Customer)customer).State;
        }
    }
}
