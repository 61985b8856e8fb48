namespace MELVABEX.Models.Entity
{
    /// <summary>简历Excel中的栏目</summary>
    public class ResumeExcelHead : Basic<long>
    {
    }
}
