namespace MELVABEX.Models.Entity
{
    /// <summary>An owner's certificate entry of a certificate, by its period (MarketController.RealEstate).</summary>
    public class CertOwner : Basic<long>
    {
        public virtual long? CertId { get; set; }
        public virtual long? PeriodId { get; set; }
    }
}
