using System;
using System.Collections;
using System.Data;
namespace Brivenex.QDF.Core.Binders
{
    /// <summary>
    /// exposes some information of underly reader`s state.
    /// read more messages there  msdn :-http://msdn.microsoft.com/zh-cn/library/tcxzkhah(v=vs.80).aspx.
    /// </summary>
    public class DataReadEventArgs : EventArgs
    {
        /// <summary>
        /// The reader is shared and still open, so a handler that advances it changes what later
        /// processing sees.
        /// </summary>
        public IDataReader Reader { set; get; }
        public int Index { set; get; }
        public IList Resulted { set; get; }
    }
}
