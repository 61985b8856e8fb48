/*
 * Sets Marry from the whole text: an unmarried marker anywhere takes priority over a married
 * marker, and if neither appears the existing value is left unchanged.
 */
using System;
using MELVABEX.Utility.ResumeTextAnalyse.Design;
 
namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    /// <summary>
    /// 婚姻状态
    /// </summary>
    public class MarryStateAnalyse:BaseAnalyseItem
    {
        public override void AnalyseTo(DataPersonResume data)
        {
            if(this.FullText.IndexOf("未婚") >=0)
            {
                data.Marry = "未婚";
            }
            else if (this.FullText.IndexOf("已婚") >= 0)
            {
                data.Marry = "已婚";
            }
        }
    }
 

}
