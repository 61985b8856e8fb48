namespace MELVABEX.Models.Entity
{
    /// <summary>Income or expense project (收支项目); Type 0 expense, 1 income; Parents lists the ids from the root.</summary>
    public class Project : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int? Type { get; set; }
        public virtual long? Parent { get; set; }
        public virtual string Parents { get; set; }
        public virtual bool? Hide { get; set; }
        public virtual Project ParentProject { get; set; }
        public virtual int? ProjectBelong { get; set; }
        public virtual string Code { get; set; }
        public virtual System.DateTime? StartTime { get; set; }
        public virtual User ProjectUser { get; set; }
        public virtual bool? QuotationSate { get; set; }
        public virtual DictionaryData ProjectScaleLevel { get; set; }
        public virtual DictionaryData DataDictionary { get; set; }
        public virtual DictionaryData CoefficientLevel { get; set; }
    }
}
