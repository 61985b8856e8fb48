/*
 * Holds one sale line's contract ID, name, amount and weight ratio as plain settable properties,
 * with no validation or computation.
 */
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 销售明细
    /// </summary>
    internal class SaleItemModel
    {
        /// 销售合同的ID
        public long? projectId { 
            // Nullable, so a line may carry no contract ID.
            get; 
            set; 
        }
        /// 销售合同的名称
        public string projectName { 
            get; 
            set; 
        }
        /// 销售合同的金额
        public decimal amount { 
            get; 
            set; 
        }
        /// 权重比例 
        public double percent { 
            get; 
            set; 
        }
    }
}
