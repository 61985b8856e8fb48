/*
 * Requires CouponId and Num on a MaterialsCouponUse entity. NotEmpty also rejects default values,
 * so a numeric zero fails.
 */
using FluentValidation;
using MELVABEX.Models.Entity;


namespace MELVABEX.Validators {
    public class MaterialsCouponUseValidator : AbstractValidator<MaterialsCouponUse> {
        public MaterialsCouponUseValidator() {
            RuleFor(u => u.CouponId).NotEmpty().WithMessage("优惠卷ID不能为空");
            RuleFor(u => u.Num).NotEmpty().WithMessage("数量不能为空");
        }
    }
}
