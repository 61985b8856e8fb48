namespace MELVABEX.Utils
{
    /// <summary>
    /// Codes of the dictionary entries the training pages read (DictionaryData.Code): the code names them,
    /// no script holds them, so each code is its own name.
    /// </summary>
    public static class DictionaryCode
    {
        public const string TrainPlanSex = "TrainPlanSex";
        public const string TrainPlanType = "TrainPlanType";
        public const string TrainGroupLevel = "TrainGroupLevel";
        public const string UserParticipationType = "UserParticipationType";
        public const string TrainPlaniIsChoice = "TrainPlaniIsChoice";
    }
}
