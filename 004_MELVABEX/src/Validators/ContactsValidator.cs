/*
 * Rejects a Contacts entity whose Name is null or empty, reporting one fixed message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
namespace MELVABEX.Validators
{
    public class ContactsValidator : AbstractValidator<Contacts>
    {
        public ContactsValidator()
        {
            RuleFor(m => m.Name).NotEmpty().WithMessage("姓名不能为空");
        }
    }
}
