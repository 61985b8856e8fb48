/*
 * FluentValidation rules for a Calendars entity: validation fails with a prompt whenever Subject
 * is empty.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
  public class CalendarsValidator : AbstractValidator<Calendars>
  {
    public CalendarsValidator()
    {
      RuleFor(calendars => calendars.Subject)
        .NotEmpty()
        .WithMessage("请您填上日历的主题！");
    }
  }
}
