/*
 * Checks a ChannelDevAndMaint record: Title, ChannelAgentId, Executor and ExecutorTime must all be
 * non-empty, and each rule that fails adds its own message.
 */
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class ChannelDevAndMaintValidator : AbstractValidator<ChannelDevAndMaint>
    {
        public ChannelDevAndMaintValidator()
        {
            RuleFor(c => c.Title).NotEmpty().WithMessage("标题不能为空");
            // If ChannelAgentId is a value type, NotEmpty also rejects its default, such as 0.
            RuleFor(c => c.ChannelAgentId).NotEmpty().WithMessage("所属渠道商不能为空");
            RuleFor(c => c.Executor).NotEmpty().WithMessage("执行人不能为空");
            RuleFor(c => c.ExecutorTime).NotEmpty().WithMessage("执行时间不能为空");
        }
    }
}
