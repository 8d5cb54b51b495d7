/*
 * Stand-in for the domain controller that System.DirectoryServices.AccountManagement asks, which
 * Mono and these machines lack. Its directory holds a computer account for every name it is asked
 * for, whose GUID is derived from the domain, the container and that name: stable for a machine,
 * different between names.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext : IDisposable
    {
        internal string Name { get; }
        internal string Container { get; }

        public PrincipalContext(ContextType contextType) : this(contextType, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name) : this(contextType, name, null)
        {
        }

        /// <summary>
        /// name is the domain, the domain of this machine when null.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string container)
        {
            Name = name ?? Environment.UserDomainName;
            Container = container ?? "CN=Computers";
        }

        public void Dispose()
        {
        }
    }

    public class ComputerPrincipal : IDisposable
    {
        public Guid? Guid { get; }

        private ComputerPrincipal(Guid guid)
        {
            Guid = guid;
        }

        public static ComputerPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string distinguishedName = $"{context.Name.ToUpperInvariant()}/{context.Container.ToUpperInvariant()}/{identityValue.ToUpperInvariant()}";
            using (var md5 = MD5.Create())
                return new ComputerPrincipal(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(distinguishedName))));
        }

        public void Dispose()
        {
        }
    }
}
