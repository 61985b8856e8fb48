// The resource accessors the customer import (ToolsController.ClientContactImport.cs) reads. The resource files
// that hold their texts are not in the project: each accessor is a stand-in that gives its own
// name and the place of the value the caller formats into it, no text of its own.
namespace Resources.Manage.Client
{
    public static class Client
    {
        public static string Batchsetterr { get { return "Batchsetterr {0}"; } }
        public static string Batchsnerr { get { return "Batchsnerr {0}"; } }
        public static string Batchset { get { return "Batchset {0}"; } }
    }
}

namespace Resources.Manage.Tools
{
    public static class Client
    {
        public static string tip { get { return "tip {0}"; } }
    }
}
