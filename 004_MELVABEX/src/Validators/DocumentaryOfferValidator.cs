/*
 * Checks Title, Customer and OfferDate separately, each failing when null, empty or its type's
 * default value, so one offer can yield up to three messages.
 */
using MELVABEX.Models.Entity;
using FluentValidation;
namespace MELVABEX.Validators
{
    public class DocumentaryOfferValidator : AbstractValidator<DocumentaryOffer>
    {
        public DocumentaryOfferValidator()
        {
            RuleFor(m => m.Title).NotEmpty().WithMessage("Title不能为空");
            RuleFor(m => m.Customer).NotEmpty().WithMessage("ID不能为空");
            RuleFor(m => m.OfferDate).NotEmpty().WithMessage("Date不能为空");
        }
    }
}
