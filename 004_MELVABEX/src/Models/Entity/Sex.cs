namespace MELVABEX.Models.Entity
{
    /// <summary>性别（表单的 "1" 是男）</summary>
    public enum Sex
    {
        女 = 0,
        男 = 1
    }
}
