namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    /// <summary>
    /// 简历解析项；AnalyseResume 按接口名反射找到所有实现
    /// </summary>
    public interface IItemAnalyse
    {
        string FullText { get; set; }
        string[] FullLines { get; set; }
        char[] FullChars { get; set; }
        char[] PartCharsClearupSpaceChar { get; set; }
        string PartTextClearupSpaceChar { get; set; }
        void AnalyseTo(DataPersonResume data);
    }
}
