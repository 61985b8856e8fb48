/*
 * Rejects a MaterialsUse that is missing its MaterialsId, Num or CustomerId.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
   public class MaterialsUseValidator:AbstractValidator<MaterialsUse>
    {
        public MaterialsUseValidator()
        {
            RuleFor(m => m.MaterialsId).NotEmpty().WithMessage("物料Id 不能为空");
            // NotEmpty fails on a default value, so a numeric quantity of 0 counts as empty here.
            RuleFor(m => m.Num).NotEmpty().WithMessage("数量 不能为空");
            RuleFor(m => m.CustomerId).NotEmpty().WithMessage("客户Id 不能为空");
        }
    }
}
