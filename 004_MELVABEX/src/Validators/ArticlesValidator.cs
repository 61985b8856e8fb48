/*
 * Defines FluentValidation rules for Articles that reject any article whose Title is null, empty
 * or whitespace.
 */
using FluentValidation;
using MELVABEX.Models.Entity;
namespace MELVABEX.Validators
{
    public class ArticlesValidator:AbstractValidator<Articles>
    {
        public ArticlesValidator()
        {
            RuleFor(m => m.Title).NotEmpty().WithMessage("消息标题不能为空！");
        }
    }
}
