/*
 * Validates a PostChange transfer request with FluentValidation. Each of the five required fields
 * has its own NotEmpty rule and message.
 */
using FluentValidation;
using MELVABEX.Models.Entity;
namespace MELVABEX.Validators
{
    /// <summary>
    /// 岗位异动申请
    /// </summary>
    public class PostChangeValidator : AbstractValidator<PostChange>
    {
        public PostChangeValidator()
        {
            RuleFor(m => m.EmployeeId).NotEmpty().WithMessage("'人力员工'不能为空！");
            RuleFor(m => m.NewDepartmentId).NotEmpty().WithMessage("调入'部门'不能为空！");
            RuleFor(m => m.NewPostId).NotEmpty().WithMessage("调入'岗位'不能为空！");
            // If ChangeDay is a value type, NotEmpty also rejects its default value, so an unset
            // date fails.
            RuleFor(m => m.ChangeDay).NotEmpty().WithMessage("调入'日期'不能为空！");
            RuleFor(m => m.Reason).NotEmpty().WithMessage("调岗'原因'不能为空！");
        }
    }
}
