/*
 * Rejects a Customer entity whose Name is null or empty, reporting one fixed message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
namespace MELVABEX.Validators
{
    public class CustomerValidator : AbstractValidator<Customer>
    {
        public CustomerValidator()
        {
            RuleFor(m => m.Name).NotEmpty().WithMessage("姓名不能为空");
        }
    }
}
