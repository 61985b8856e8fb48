/*
 * FluentValidation rules for a TrainingProgram entity: validation fails with a prompt whenever
 * Subject is empty.
 */
using MELVABEX.Models.Entity;
using FluentValidation;

namespace MELVABEX.Validators
{
  public class TrainingProgramValidator : AbstractValidator<TrainingProgram>
  {
    public TrainingProgramValidator()
    {
      RuleFor(trainingProgram => trainingProgram.Subject)
        .NotEmpty()
        .WithMessage("请您填上培训的主题！");
    }
  }
}
