using System;

namespace MELVABEX.Utility.ResumeTextAnalyse
{
    /// <summary>
    /// 简历文本分析结果
    /// </summary>
    public class DataPersonResume
    {
        public string Name { get; set; }
        public char SexText { get; set; }
        /// <summary>
        /// 性别，同 SexText
        /// </summary>
        public char Sex { get { return SexText; } }
        public DateTime? Birthday { get; set; }
        public string IDCardNumber { get; set; }
        public string Mobile { get; set; }
        public string QQ { get; set; }
        public string Email { get; set; }
        public int? HightInt { get; set; }
        public string Marry { get; set; }
        public string Address { get; set; }
        public string HomePlace { get; set; }
        public string JobAddr { get; set; }
        public string Salary { get; set; }
        public string DegreeText { get; set; }
        public string GraduateSchool { get; set; }
        public DateTime? Graduate { get; set; }
        public string Professional { get; set; }
        public string Ministry { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        public string Worktime { get; set; }
        public string ErrorMessage { get; set; }
    }
}
