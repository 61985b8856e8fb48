namespace MELVABEX.Utility.ResumeTextAnalyse.Data
{
    /// <summary>
    /// 学历；名称即显示文字（存为 DataPersonResume.DegreeText）
    /// </summary>
    public enum EducationType
    {
        小学,
        中专,
        技校,
        高中,
        大专,
        本科,
        研究生,
        硕士,
        博士
    }
}
