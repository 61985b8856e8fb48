/*
 * Validates a MarketingCampaign by requiring its theme, target audience group and promotional
 * products to be non-empty, each failing rule adding its own Chinese message.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
using System.Web;

namespace MELVABEX.Validators
{
    public class MarketingCampaignValidator : AbstractValidator<MarketingCampaign>
    {
        public MarketingCampaignValidator()
        {
            RuleFor(p => p.CampaignTheme).NotEmpty().WithMessage("营销方案主题不能为空！");
            RuleFor(p => p.AudienceTargetGroup).NotEmpty().WithMessage("广告定位目标群体不能为空！");
            RuleFor(p => p.PromotionalProducts).NotEmpty().WithMessage("促销产品不能为空！");
        }
    }
}
