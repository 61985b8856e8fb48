/*
 * FluentValidation rules for SalesOpportunities that require a chosen customer, a title and a
 * discovery date.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
  public class SalesOpportunitiesValidator : AbstractValidator<SalesOpportunities>
  {
    public SalesOpportunitiesValidator()
    {
      // Customer must be greater than zero, so zero or a negative value counts as no customer
      // chosen.
      RuleFor(salesOpportunities => salesOpportunities.Customer)
        .Must((n, m)=>{return m>0;})
        .WithMessage("请您选择客户");

      RuleFor(salesOpportunities => salesOpportunities.Title)
        .NotEmpty()
        .WithMessage("请您填上销售机会的标题");

      // NotEmpty also rejects the type's default value, so an unset date fails.
      RuleFor(salesOpportunities => salesOpportunities.DiscoverDate)
        .NotEmpty()
        .WithMessage("请您填上发现商机的时间");
    }
  }
}
