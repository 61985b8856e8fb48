namespace MELVABEX.Models.Entity
{
    /// <summary>The sources a clue comes from (Clues.RelationSource); a campaign's clues are source 2, as the campaign's clue count reads them.</summary>
    public static class ClueRelationSource
    {
        public const int RelationSource_MarketingCampaign = 2;
    }
}
