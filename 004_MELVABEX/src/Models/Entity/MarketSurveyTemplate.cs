namespace MELVABEX.Models.Entity
{
    /// <summary>A market survey's questionnaire template (MarketController.17).</summary>
    public class MarketSurveyTemplate : Basic<long>
    {
    }
}
