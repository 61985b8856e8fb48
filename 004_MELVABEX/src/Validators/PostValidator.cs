/*
 * Validates a Post with FluentValidation. It requires a name, a headcount above zero and a salary
 * level.
 */
using FluentValidation;
using MELVABEX.Models.Entity;
namespace MELVABEX.Validators
{
    public class PostValidator : AbstractValidator<Post>
    {
        public PostValidator()
        {
            
            RuleFor(m => m.Name).NotEmpty().WithMessage("'岗位名称'不能为空！");
            // A headcount of 0 or below fails GreaterThan(0) and reports the same message as a
            // missing value.
            RuleFor(m => m.NumberOfPeoples).NotNull().WithMessage("'定员'不能为空！").GreaterThan(0).WithMessage("'定员'不能为空！");
            RuleFor(m => m.SalaryLevel).NotEmpty().WithMessage("'薪级'不能为空！");

        }
    }
}
