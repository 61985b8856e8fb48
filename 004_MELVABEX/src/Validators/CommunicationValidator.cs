/*
 * Checks a Communication with FluentValidation: seven required fields, each failing with its own
 * message when null, empty, whitespace or default.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public class CommunicationValidator : AbstractValidator<Communication>
    {
        public CommunicationValidator()
        {
            // If the id is a value type, NotEmpty treats its default, such as 0, as missing, not
            // only null.
            RuleFor(x => x.EmployeeId).NotEmpty().WithMessage("请选择员工");
            RuleFor(x => x.Time).NotEmpty().WithMessage("请选择沟通时间");
            RuleFor(x => x.Place).NotEmpty().WithMessage("请选择沟通地点");
            RuleFor(x => x.PersonInCharge).NotEmpty().WithMessage("请选择沟通人");
            RuleFor(x => x.Subject).NotEmpty().WithMessage("请输入工作内容");
            RuleFor(x => x.Target).NotEmpty().WithMessage("请输入沟通目的");
            RuleFor(x => x.Content).NotEmpty().WithMessage("请输入沟通内容");
           
        }
    }
}
