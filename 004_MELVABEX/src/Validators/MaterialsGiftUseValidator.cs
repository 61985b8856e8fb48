/*
 * Rejects a MaterialsGiftUse whose GiftId, Num or CustomerId is empty, giving one message for each
 * failing field.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
   public class MaterialsGiftUseValidator:AbstractValidator<MaterialsGiftUse>
    {
        public MaterialsGiftUseValidator()
        {
            RuleFor(m => m.GiftId).NotEmpty().WithMessage("礼品Id 不能为空");
            // NotEmpty also fails on a type's default value, so a numeric Num of 0 is rejected.
            RuleFor(m => m.Num).NotEmpty().WithMessage("数量 不能为空");
            RuleFor(m => m.CustomerId).NotEmpty().WithMessage("客户Id 不能为空");
        }
    }
}
