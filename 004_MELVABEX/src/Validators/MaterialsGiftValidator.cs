/*
 * Rejects a MaterialsGift that lacks a Name or SupliersId; every rule runs, so both messages can
 * be reported together.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
   public class MaterialsGiftValidator:AbstractValidator<MaterialsGift>
    {
        public MaterialsGiftValidator()
        {
            this.RuleFor(m => m.Name).NotEmpty().WithMessage("礼品名称 不能为空");
            RuleFor(m => m.SupliersId).NotEmpty().WithMessage("供应商Id 不能为空");
        }
    }
}
