/*
 * Fills Address with the text that follows the first label yielding a non-null result. Four labels
 * are tried in a fixed order, each only while Address is still null.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    /// <summary>
    /// 现所在地分析
    /// </summary>
    public class NowAddressAnalyse: BaseAnalyseItem
    {
        public override void AnalyseTo(DataPersonResume data)
        {
            // This first lookup always assigns, so any address set earlier is replaced, possibly
            // with null.
            data.Address = UtilChar.GetBackChinaWordByFindWord(this.FullText, this.FullChars, "现居住地址：");

            if (data.Address == null)
            {
                data.Address = UtilChar.GetBackChinaWordByFindWord(this.FullText, this.FullChars, "现所在地：");
            }

            if (data.Address == null)
            {
                data.Address = UtilChar.GetBackChinaWordByFindWord(this.FullText, this.FullChars, "现所在城市：");
            }

            if (data.Address == null)
            {
                // This label has no colon, so it is tried only after the three colon-ended labels
                // fail.
                data.Address = UtilChar.GetBackChinaWordByFindWord(this.FullText, this.FullChars, "居住地址");
            }
            
        }
    }
 

}
