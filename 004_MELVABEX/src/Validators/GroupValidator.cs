/*
 * Validates Group: Name must be non-blank and NumberOfPeoples must be set.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public class GroupValidator : AbstractValidator<Group> 
    {
        public GroupValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("请输入团队名称");
            // If this count is numeric, 0 fails here, since NotEmpty rejects a type's default
            // value.
            RuleFor(x => x.NumberOfPeoples).NotEmpty().WithMessage("请输入团队人数");
        }
    }
}
