/*
 * Validates Credentials, requiring only that Name is not null, empty or whitespace.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public class CredentialsValidator : AbstractValidator<Credentials>
    {
        public CredentialsValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("留下您的姓名吧");
        }
    }
}
