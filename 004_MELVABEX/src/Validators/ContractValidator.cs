/*
 * Validates a Contract by requiring seven properties to be non-empty, each with its own Chinese
 * message; the rules run independently, so one check can report several failures.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
using System.Web;

namespace MELVABEX.Validators
{
    public class ContractValidator : AbstractValidator<Contract>
    {
        public ContractValidator()
        {
            RuleFor(p => p.ContractName).NotEmpty().WithMessage("合同名称不能为空！");
            RuleFor(p => p.ContractNum).NotEmpty().WithMessage("合同编号不能为空！");
            RuleFor(p => p.SignAContractDate).NotEmpty().WithMessage("签订合同日期不能为空！");
            // If Amount is a value type, NotEmpty treats its default, such as zero, as empty and
            // fails.
            RuleFor(p => p.Amount).NotEmpty().WithMessage("合同金额不能为空！");
            RuleFor(p => p.Customer).NotEmpty().WithMessage("客户名称不能为空！");
            RuleFor(p => p.StartDate).NotEmpty().WithMessage("开始时间不能为空！");
            RuleFor(p => p.EndDate).NotEmpty().WithMessage("结束时间不能为空！");
        }
    }
}
