namespace Brivenex.QDF.Core.IProtocols
{
    /// <summary>
    /// 默认协议规则
    /// </summary>
    public enum ProtocolFalge
    {
        /// <summary>
        /// 忽略模式
        /// </summary>
        Igonre,
        /// <summary>
        /// 选择模式
        /// </summary>
        Selected
    }
}
