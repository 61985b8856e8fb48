/*
 * Rejects a User whose user name, full name, password or phone is empty, using FluentValidation
 * rules.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public class UserValidator:AbstractValidator<User>
    {
        public UserValidator()
        {
            // Each rule runs on its own, so several empty fields report several errors.
            RuleFor(u => u.UserName).NotEmpty().WithMessage("不能为空！");
            RuleFor(u => u.FullName).NotEmpty().WithMessage("不能为空!");
            RuleFor(u => u.Password).NotEmpty().WithMessage("不能为空!");
            RuleFor(u => u.Phone).NotEmpty().WithMessage("不能为空!");
        }
    }
}
