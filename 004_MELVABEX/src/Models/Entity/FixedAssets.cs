using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssets : Basic<long>
    {
        public virtual string Address { get; set; }

        public virtual string AssetsNo { get; set; }

        public virtual FixedAssetsType AssetsType { get; set; }

        public virtual decimal? BillMoney { get; set; }

        public virtual string Code { get; set; }

        public virtual int? DepreciationPeriod { get; set; }

        public virtual DateTime? DepreciationStart { get; set; }

        public virtual FixedAssetsType FixedAssetsType { get; set; }

        public virtual string Name { get; set; }

        public virtual decimal? NetWorth { get; set; }

        public virtual decimal? ResidualValue { get; set; }

        public virtual decimal? ResidualValueRate { get; set; }

        public virtual string Specification { get; set; }

        public virtual int? State { get; set; }

        public virtual FixedAssetsType Type { get; set; }

        public virtual string Unit { get; set; }

        public virtual User UsesBy { get; set; }

        public virtual DateTime? EntryTime { get; set; }

        public virtual bool? IsStopDepreciation { get; set; }

        public virtual DateTime? StopDepreciation { get; set; }

        /// <summary>
        /// 保存资产的配置清单：每行记下所属资产与新增人
        /// </summary>
        public virtual void SaveConfig(List<FixedAssetsConfig> configs, User addBy)
        {
            foreach (var config in configs ?? new List<FixedAssetsConfig>())
            {
                config.Repository = Repository;
                config.AssetsId = Id;
                config.AddBy = addBy;
                config.AddTime = DateTime.Now;
                config.Save();
            }
        }

        public virtual DateTime? UsesTime { get; set; }
    }
}
