using MELVABEX.Models.Entity;

namespace MELVABEX.Models
{
    /// <summary>
    /// Builds the message record that tells about a new record of a module (who made it, on which record).
    /// </summary>
    public static class MessageDistribute
    {
        public static object SendMsg(User user, Customer customer, Basic<long> model, string messageFlowType)
        {
            return MessageFlow.CreateModel(user, model, messageFlowType);
        }
    }
}
