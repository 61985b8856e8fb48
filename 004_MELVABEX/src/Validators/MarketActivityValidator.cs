/*
 * FluentValidation rules for a MarketActivity, which check only that ActivityTheme is not empty.
 */
using System.Web;
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators
{
    public class MarketActivityValidator : AbstractValidator<MarketActivity>
    {
        public MarketActivityValidator()
        {
            RuleFor(x => x.ActivityTheme).NotEmpty().WithMessage("请填写活动主题");
        }
    }
}
