/*
 * Validates a LabourContract with FluentValidation, requiring a Title and an EmployeeId, and gives
 * each failing rule its own message.
 */
using System.Web;
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class LabourContractValidator : AbstractValidator<LabourContract> 
    { 
        public LabourContractValidator() 
        {
            RuleFor(x => x.Title).NotEmpty().WithMessage("请填写名称");
            RuleFor(x => x.EmployeeId).NotEmpty().WithMessage("请选择员工");
        }
    }
}
