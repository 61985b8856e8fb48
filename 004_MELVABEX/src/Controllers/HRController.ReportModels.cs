using System;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
    }
}

/// <summary>
/// Both classes sit in the global namespace, outside MELVABEX.Controllers.
/// </summary>
public class HRDestData 
{
    public long Id { set; get; }
    public string Name { set; get; }
    public string GroupName { set; get; }
    /// <summary>
    /// Nullable, so a record may have no date.
    /// </summary>
    public DateTime? Date { set; get; }

}

public class countData
{
    public int numder { set; get; }
    public string Name { set; get; }
}
