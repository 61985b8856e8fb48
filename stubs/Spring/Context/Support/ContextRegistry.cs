// Stands in for Spring.NET's ContextRegistry (Spring.Core, Spring.Context.Support): holds the
// context the application registers, for code that reaches it through GetContext().
using System;

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static IApplicationContext _context;

        public static void RegisterContext(IApplicationContext context)
        {
            _context = context;
        }

        public static IApplicationContext GetContext()
        {
            if (_context == null)
            {
                throw new InvalidOperationException("No application context has been registered.");
            }
            return _context;
        }
    }
}
