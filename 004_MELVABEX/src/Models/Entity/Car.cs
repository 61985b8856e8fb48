using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Car : Basic<long>
    {
        public virtual User AppointPerson { get; set; }

        public virtual DateTime? AppointTime { get; set; }

        public virtual DateTime? BeginTime { get; set; }

        public virtual string Brand { get; set; }

        public virtual string CarNo { get; set; }

        public virtual int? CarState { get; set; }

        public virtual string Destination { get; set; }

        public virtual string Driver { get; set; }

        public virtual string DriverMobile { get; set; }

        public virtual DateTime? EndTime { get; set; }

        public virtual string Model { get; set; }

        public virtual string Reason { get; set; }

        public virtual User CurrentUser { get; set; }

        public virtual User Apply { get; set; }

        /// <summary>
        /// 车辆在某时的占用：0 空闲，1 已预约（申请或派车待出发），2 正在使用（派车后在用车时段内）
        /// </summary>
        public virtual int GetCarStatus(DateTime? useTime)
        {
            var time = useTime ?? DateTime.Now;
            if (State == null || State == 0 || BeginTime == null || EndTime == null || time < BeginTime || time > EndTime)
                return 0;
            return State == 3 && DateTime.Now >= BeginTime ? 2 : 1;
        }

        public virtual int? State { get; set; }

        public virtual DateTime? StateModifyTime { get; set; }

        public virtual string Code { get; set; }

        public virtual int? OwnType { get; set; }

        public virtual string OwnName { get; set; }

        public virtual string Unit { get; set; }

        public virtual string CarType { get; set; }

        public virtual string FuelType { get; set; }

        public virtual string Displacement { get; set; }

        public virtual string NumberPlate { get; set; }

        public virtual string Chassis { get; set; }

        public virtual string Engine { get; set; }

        public virtual DateTime? BuyTime { get; set; }

        public virtual int? VehAge { get; set; }

        public virtual int? StopAge { get; set; }

        public virtual DateTime? ScrapTime { get; set; }

        public virtual string Color { get; set; }

        public virtual string InsureName { get; set; }

        public virtual string BelongTo { get; set; }

        public virtual string Image { get; set; }
    }
}
