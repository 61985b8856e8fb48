/*
 * Validates ChannelPolicy with FluentValidation, rejecting a null, empty or whitespace Title.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
    public class ChannelPolicyValidator : AbstractValidator<ChannelPolicy>
    {
        public ChannelPolicyValidator()
        {
            RuleFor(x => x.Title).NotEmpty().WithMessage("请输入渠道政策标题");
        }
    }
}
