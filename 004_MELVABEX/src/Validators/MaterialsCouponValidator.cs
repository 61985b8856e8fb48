/*
 * Requires both CouponNumber and CouponName on a MaterialsCoupon. The rules run independently, so
 * both messages can be reported together.
 */
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators {
    public class MaterialsCouponValidator : AbstractValidator<MaterialsCoupon> {
        public MaterialsCouponValidator() {
            RuleFor(u => u.CouponNumber).NotEmpty().WithMessage("优惠卷编号不能为空");
            RuleFor(u => u.CouponName).NotEmpty().WithMessage("优惠卷名称不能为空");
        }
    }
}
