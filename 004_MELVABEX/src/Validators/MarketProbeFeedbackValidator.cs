/*
 * Fails a MarketProbeFeedback entity whose Title is null, empty or whitespace, reporting the
 * attached message.
 */
using FluentValidation;
using MELVABEX.Models.Entity;

namespace MELVABEX.Validators {    
    public class MarketProbeFeedbackValidator: AbstractValidator<MarketProbeFeedback> {
       public MarketProbeFeedbackValidator() {
          RuleFor(u => u.Title).NotEmpty().WithMessage("标题不能为空");
        }  
    }
}
