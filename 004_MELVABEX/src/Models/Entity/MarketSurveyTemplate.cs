namespace MELVABEX.Models.Entity
{
    /// <summary>A market survey's questionnaire template (MarketController.MarketSurveys).</summary>
    public class MarketSurveyTemplate : Basic<long>
    {
    }
}
