/*
 * FluentValidation rules for a DailyReport entity: validation fails with a prompt whenever
 * ReportTitle is empty.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
  public class DailyReportValidator : AbstractValidator<DailyReport>
  {
    public DailyReportValidator()
    {
      RuleFor(dailyReport => dailyReport.ReportTitle)
        .NotEmpty()
        .WithMessage("请您填上日报的标题！");
    }
  }
}
