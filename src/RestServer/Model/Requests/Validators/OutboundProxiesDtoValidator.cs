/*
 * Validates an OutboundProxiesDto with FluentValidation. The primary host and port are required,
 * and the check period must be 0 or at least 30. The backup host list must be well formed when one
 * is given, and the backup host and port must be given together.
 */
using System.Linq;
using FluentValidation;

namespace TorroVo.RestServer.Model.Requests.Validators
{
    public class OutboundProxiesDtoValidator : AbstractValidator<OutboundProxiesDto>
    {
        public OutboundProxiesDtoValidator()
        {
            RuleFor(x => x.PrimaryProxyHost)
                .NotEmpty(); RuleFor(x => x.PrimaryProxyPort).GreaterThan(0);

            RuleFor(x => x.CheckPeriodSeconds).GreaterThanOrEqualTo(30)
                .When(x => x.CheckPeriodSeconds != 0);

            RuleFor(x => x.BackupOutboundHostsList).Must(x => ValidateBackupOutboundHostsList(x)).When(
                x => !string.IsNullOrEmpty(x.BackupOutboundHostsList));

            // A port without a host, or a host without a port, fails. Leaving both empty passes.
            RuleFor(x => x.BackupProxyHost).NotEmpty().When(x => x.BackupProxyPort != 0);
            RuleFor(x => x.BackupProxyPort).GreaterThan(0).When(x => !string.IsNullOrEmpty(x.BackupProxyHost));
        }

        private bool ValidateBackupOutboundHostsList(string arg)
        {
            // Example: "a:5060, b:5061" trims to two distinct entries that each split into a host
            // and an int port, so it passes. "a:5060,A:5060" fails as a case-insensitive
            // duplicate, and "a" fails because it has no port.
            string[] parts = arg.Split(',').Select(x => x.Trim()).ToArray();
            if (parts.Distinct(System.StringComparer.OrdinalIgnoreCase).Count() != parts.Length)
                return false;

            foreach (string hostPort in parts)
            {
                string[] hostPortSpecification = hostPort.Split(':');
                if (hostPortSpecification.Length != 2)
                    return false;

                int port;
                if (!int.TryParse(hostPortSpecification[1], out port))
                    return false;
            }
            return true;
        }
    }
}
