/*
 * Rejects a Bill whose BillCode, Creator or CreateDate is empty, each rule giving its own message.
 */
using System.Linq.Expressions;
using System.Web;
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class BillValidator : AbstractValidator<Bill>
    {
        public BillValidator()
        {
            RuleFor(c => c.BillCode).NotEmpty().WithMessage("流水号不能为空");
            RuleFor(c => c.Creator).NotEmpty().WithMessage("创建人不能为空");
            // NotEmpty also fails a value type left at its default.
            RuleFor(c => c.CreateDate).NotEmpty().WithMessage("创建时间不能为空");
        }
    }
}
