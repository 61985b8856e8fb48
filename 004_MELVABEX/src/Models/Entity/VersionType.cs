namespace MELVABEX.Models.Entity
{
    /// <summary>Edition of the product.</summary>
    public enum VersionType
    {
        None,
        Development,
        Domestrate,
        Finance,
        SaaS,
        Trial,
        Community,
        Enterprise
    }
}
