/*
 * FluentValidation rules for CompanyInfo that require both the full company name and its short
 * name.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
  public class CompanyInfoValidator : AbstractValidator<CompanyInfo>
  {
    public CompanyInfoValidator()
    {
      RuleFor(companyInfo => companyInfo.CompanyName)
        .NotEmpty()
        .WithMessage("请您填上公司的名称！");
      // This rule is checked separately from the CompanyName rule, so one object can report both
      // messages.
      RuleFor(companyInfo => companyInfo.ShortName)
        .NotEmpty()
        .WithMessage("请您填上公司的简称！");
    }
  }
}
