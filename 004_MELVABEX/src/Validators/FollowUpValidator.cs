/*
 * Rejects a FollowUp entity whose Theme is null or empty, reporting one fixed message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
namespace MELVABEX.Validators
{
    public class FollowUpValidator : AbstractValidator<FollowUp>
    {
        public FollowUpValidator()
        {
            RuleFor(m => m.Theme).NotEmpty().WithMessage("标题不能为空");
        }
    }
}
