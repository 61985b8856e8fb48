using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 消息流：谁在何时对哪条记录做了什么（MessageFlowType 为动作说明）
    /// </summary>
    public class MessageFlow : Basic<long>
    {
        public virtual string MessageFlowType { get; set; }
        public virtual string ModelName { get; set; }
        public virtual long ModelId { get; set; }

        public static MessageFlow CreateModel(User user, Basic<long> model, string messageFlowType)
        {
            return new MessageFlow { AddBy = user, AddTime = DateTime.Now, ModelName = model.GetType().Name, ModelId = model.Id, MessageFlowType = messageFlowType };
        }
    }
}
