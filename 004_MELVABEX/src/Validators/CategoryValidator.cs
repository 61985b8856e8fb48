/*
 * Validates a Category by requiring a non-empty Name, otherwise reporting the fixed Chinese
 * message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
using System.Web;

namespace MELVABEX.Validators
{
    public class CategoryValidator : AbstractValidator<Category>
    {
        public CategoryValidator()
        {
            RuleFor(p => p.Name).NotEmpty().WithMessage("配送商名不能为空！");
        }
    }
}
