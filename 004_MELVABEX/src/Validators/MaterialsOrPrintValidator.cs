/*
 * Applies to MaterialsOrPrint the same two checks the gift validator makes: Name and SupliersId
 * must be non-empty, and each failure adds its own message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public  class MaterialsOrPrintValidator : AbstractValidator<MaterialsOrPrint>
    {

        public MaterialsOrPrintValidator()
        {
            this.RuleFor(m => m.Name).NotEmpty().WithMessage("印品名称 不能为空");
            this.RuleFor(m => m.SupliersId).NotEmpty().WithMessage("供应商Id 不能为空");
        }
    }
}
