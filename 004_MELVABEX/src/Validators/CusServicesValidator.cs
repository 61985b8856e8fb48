/*
 * Fails validation of a CusServices entity when its Title is null, empty or whitespace-only.
 */
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators {
    public class CusServicesValidator : AbstractValidator<CusServices> {
        public CusServicesValidator() {
            RuleFor(u => u.Title).NotEmpty().WithMessage("标题不能为空");        
        }
    }
}
