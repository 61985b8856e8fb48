/*
 * Event data carrying the item about to be transformed, as an untyped object.
 */
using System;
namespace Brivenex.QDF.Core.Binders
{
    public class TransformBeforeEventArgs : EventArgs
    {
        public object Item { set; get; }
    }
}
