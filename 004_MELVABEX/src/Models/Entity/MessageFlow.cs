using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 消息流：谁在何时对哪条记录做了什么（MessageFlowType 为动作说明）
    /// </summary>
    public class MessageFlow : Basic<long>
    {
        public virtual string MessageFlowType { get; set; }
        public virtual string ModelName { get; set; }
        public virtual long ModelId { get; set; }
        public virtual int state { get; set; }
        public virtual string remark { get; set; }
        public virtual string AttachmentUrl { get; set; }
        public virtual string PersonOption { get; set; }
        public virtual long? PersonOption1 { get; set; }
        public virtual long? OpinionList { get; set; }
        public virtual string OpinionText { get; set; }
        public virtual string EMail { get; set; }
        public virtual string EMail1 { get; set; }
        public virtual string NickName { get; set; }
        public virtual string CTypeValue { get; set; }
        public virtual string Mobile { get; set; }
        public virtual string OfficeTel { get; set; }
        public virtual string CarUsageOption { get; set; }
        public virtual string CarUsageReason { get; set; }
        public virtual DateTime? StaffAppoint1 { get; set; }
        public virtual DateTime? StaffAppoint2 { get; set; }
        public virtual string PersonIdCode { get; set; }
        public virtual string PersonBank { get; set; }
        public virtual string PersonAccount { get; set; }
        public virtual string Overtimereason { get; set; }
        public virtual string CarNumber { get; set; }
        public virtual string StaffCode { get; set; }
        public virtual string CarType { get; set; }
        public virtual string ArriveTime { get; set; }
        public virtual string ApplyReason { get; set; }
        public virtual string PersonBirthAddress { get; set; }
        public virtual DateTime? PersonBirthDate { get; set; }
        public virtual string Nation { get; set; }
        public virtual string CarNumberPlate { get; set; }
        public virtual EmployeeCertificates CBidcard { get; set; }
        public virtual EmployeeCertificates CBpermit { get; set; }
        public virtual EmployeeCertificates CBtaxi { get; set; }
        public virtual EmployeeCertificates CBdriving { get; set; }
        public virtual string BloodType { get; set; }
        public virtual string SpecialHobbies { get; set; }
        public virtual string SpecialCertificates { get; set; }
        public virtual string Health { get; set; }
        public virtual string HeightWeight { get; set; }
        public virtual string WorkWear { get; set; }
        public virtual string MedicalHistory { get; set; }
        public virtual string OperativeRecord { get; set; }
        public virtual string Insurance { get; set; }
        public virtual string MedicalRecord { get; set; }
        public virtual string SanDaCertificates { get; set; }
        public virtual string ServiceRecords { get; set; }
        public virtual string SocialSecurityAccount { get; set; }

        public static MessageFlow CreateModel(User user, Basic<long> model, string messageFlowType)
        {
            return new MessageFlow { AddBy = user, AddTime = DateTime.Now, ModelName = model.GetType().Name, ModelId = model.Id, MessageFlowType = messageFlowType };
        }
    }
}
