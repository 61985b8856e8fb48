/*
 * Validates a Knowledges entity with FluentValidation, requiring both a Title and a CategoryId.
 */
using System.Web;
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class KnowledgesValidator : AbstractValidator<Knowledges>
    {
        public KnowledgesValidator()
        {
            RuleFor(x => x.Title).NotEmpty().WithMessage("请填写名称");
            // If CategoryId is a value type, its default, such as 0, counts as empty.
            RuleFor(x => x.CategoryId).NotEmpty().WithMessage("请选择目录");
        }
    }
}
