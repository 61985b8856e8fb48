/*
 * Flags a Complaints entity as invalid when its Ttirle is null, empty or blank.
 */
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators {   
   public class ComplaintsValidator: AbstractValidator<Complaints> {
      public ComplaintsValidator() {
        RuleFor(u => u.Ttirle).NotEmpty().WithMessage("标题不能为空");
      }
   }
}
