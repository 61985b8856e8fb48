using System;

namespace MELVABEX.Utils
{
    /// <summary>
    /// A change to an entity as its change handlers receive it (OfficeController.SendMsgDaily): the kind of
    /// change (CurProperty), the entity, the context the handlers write their entries into, and whether a
    /// handler has dealt with it.
    /// </summary>
    public class EntityChangedEventArgs : EventArgs
    {
        public string CurProperty { get; set; }
        public object Entity { get; set; }
        public object OPContext { get; set; }
        public bool Cancled { get; set; }
    }
}
