/*
 * FluentValidation rules for a Brand entity, rejecting it when its Name is empty.
 */
using System.Web;
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class BrandValidator:AbstractValidator<Brand>
    {
        public BrandValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("请输入品牌名称");
        }

    }
}
