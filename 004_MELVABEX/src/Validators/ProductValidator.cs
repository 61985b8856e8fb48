/*
 * Defines FluentValidation rules for Product that reject any product whose Name is null, empty or
 * whitespace.
 */
using FluentValidation;
using MELVABEX.Models.Entity;
namespace MELVABEX.Validators
{
    public class ProductValidator : AbstractValidator<Product>
    {
        public ProductValidator()
        {
            RuleFor(m => m.Name).NotEmpty().WithMessage("产品名称不能为空！");
        }
    }
}
