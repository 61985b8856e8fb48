namespace MELVABEX.Models.Entity
{
    /// <summary>A competition item of HRController.StudentStaffData, in a tree (its parent's id and name are read from Parent).</summary>
    public class GameType : Basic<string>
    {
        public virtual string Name { get; set; }
        public virtual string IsRoot { get; set; }
        public virtual int OrderIndex { get; set; }
        public virtual GameType Parent { get; set; }
        public virtual string ParentId { get { return Parent == null ? null : Parent.Id; } }
        public virtual string ParentName { get { return Parent == null ? null : Parent.Name; } }
    }
}
