namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's question or consultation and its closing (CustomerController.ListMergeImport); the state, type, level and
    /// dictionary codes are chosen here (no file gives them).</summary>
    public class CustomerQuestion : Basic<long>
    {
        public const int CUS_STATE_PROCESS = 1, CUS_STATE_PAUSE = 2, CUS_STATE_CLOSE = 3, CUS_LEVEL_QUETSION = 10;
        public const string CUS_TYPE_CONSUL = "consultation", CUS_DIC_CLOSECAUSE = "question.closecause", CUS_PROCESS_OLDSTATE = "1";

        public virtual Customer Customer { get; set; }
        public virtual string CreatedBy { get; set; }
        public virtual System.DateTime? CreatedDate { get; set; }
        public virtual string UpdatedBy { get; set; }
        public virtual System.DateTime? UpdatedDate { get; set; }
        public virtual long? DataOwnerId { get; set; }
        public virtual string ClosureText { get; set; }
        public virtual System.DateTime? FaceTime { get; set; }
        public virtual string ClosureUser { get; set; }
        public virtual System.DateTime? ClosureTime { get; set; }
        public virtual int State { get; set; }
        public virtual DictionaryData CloseCause { get; set; }
    }
}
