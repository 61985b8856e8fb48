namespace MELVABEX.Models.Entity
{
    /// <summary>A student of HRController.StudentStaffData's competition and award pieces.</summary>
    public class Student : Basic<string>
    {
        public virtual string Code { get; set; }
        public virtual string Name { get; set; }
        public virtual string Sect { get; set; }
        public virtual string Department { get; set; }
        public virtual int Sex { get; set; }
        public virtual string State { get; set; }
        public virtual string Idcard { get; set; }
        public virtual bool? IsDelete { get; set; }
        public virtual bool? DelFlag { get; set; }
        public virtual string IDNumber { get; set; }
        public virtual string RegistrationNo { get; set; }
        public virtual string EthnicGroup { get; set; }
        public virtual string Country { get; set; }
        public virtual string Nation { get; set; }
        public virtual string NativePlace1 { get; set; }
        public virtual string NativePlace2 { get; set; }
        public virtual System.DateTime? BirthDate { get; set; }
    }
}
