/*
 * Rejects a Calls entity whose CallsMobile is null or empty, reporting one fixed message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
namespace MELVABEX.Validators
{
    public class CallsValidator : AbstractValidator<Calls>
    {
        public CallsValidator()
        {
            RuleFor(m => m.CallsMobile).NotEmpty().WithMessage("客户手机不能为空");
        }
    }
}
