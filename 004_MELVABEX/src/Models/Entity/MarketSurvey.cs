using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A market survey questionnaire (市场调查问卷) of MarketController.MarketSurveys: its place, template, state and answers (probe).</summary>
    public class MarketSurvey : Basic<long>
    {
        public virtual string Survey_name { get; set; }
        public virtual string Survey_code { get; set; }
        public virtual string Survey_hospitalname { get; set; }
        public virtual string Survey_templateName { get; set; }
        public virtual DictionaryData Province_Data { get; set; }
        public virtual DictionaryData City_Data { get; set; }
        public virtual bool Survey_IsOverview { get; set; }
        public virtual string Survey_createName { get; set; }
        public virtual DateTime Survey_createdate { get; set; }
        public virtual int? Surveystate { get; set; }
        public virtual int? Schedule { get; set; }
        public virtual int? AuditState { get; set; }
        public virtual MarketSurveyProbe probe { get; set; }
        public virtual User publishUser { get; set; }
        public virtual DictionaryData SDKvall { get; set; }
        public virtual DictionaryData RelationShow { get; set; }
        public virtual string selectedProId { get; set; }
        public virtual string syatents { get; set; }
        public virtual string PublishUser_show { get; set; }
        public virtual string PublishUser_show_value { get; set; }
        public virtual string Publishdept { get; set; }
        public virtual string Publishdept_value { get; set; }
    }
}
