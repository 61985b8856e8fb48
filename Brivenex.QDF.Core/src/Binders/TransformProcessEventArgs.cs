using System;
using Brivenex.QDF.Core.IProtocols;
namespace Brivenex.QDF.Core.Binders
{
    /// <summary>
    /// exposes some information of underly transform process state.
    /// </summary>
    public class TransformProcessEventArgs:EventArgs
    {
        /// <summary>
        /// The property currently being written.
        /// </summary>
        public PropertyEntity PropertyWapper { set; get; }
        /// <summary>
        /// The value for that property.
        /// </summary>
        public object Value { set; get; }
    }
}
