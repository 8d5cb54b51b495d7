/*
 * Requires each UserDto's SipUri to be non-null and to parse with SipUriParser. The "Invalid SIP
 * URI" message applies to the parse rule.
 */
using FluentValidation;
using Microsoft.Rtc.Signaling;

namespace TorroVo.RestServer.Model.Requests.Validators
{
    public class UserDtoValidator : AbstractValidator<UserDto>
    {
        public UserDtoValidator()
        {
            RuleFor(x => x.SipUri).NotNull().Must(x => SipUriParser.TryParse(x, out _)).WithMessage("Invalid SIP URI");
        }
    }
}
