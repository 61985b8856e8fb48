namespace MELVABEX.Models.Entity
{
    /// <summary>A production or inspection record of a project, listed by MarketController.MarketSurveys's overview.</summary>
    public class ProducteBody : Basic<long>
    {
        public virtual long? Project_Id { get; set; }
        public virtual string ProLineCode { get; set; }
        public virtual string BatchNumber { get; set; }
        public virtual string TemplateSubstring { get; set; }
        public virtual string TemplateCode { get; set; }
        public virtual string TemplateName { get; set; }
    }
}
