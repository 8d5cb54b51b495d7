/*
 * Builds the process-wide AutoMapper configuration that turns platform, MWI, license, HA and proxy
 * objects into REST response models, and turns a UserDto into a users-file entry. StartAsync must
 * run before any Mapper.Map call. It validates the configuration and fails startup if a map leaves
 * a destination member unset.
 */
using System;
using System.Threading.Tasks;

using AutoMapper;
using NLog;
using TorroVo.RestServer.Model.Responses;
using TorroVo.RestServer.Model.Requests;
using TorroVo.LyncPlatform;
using TorroVo.Mwi;
using TorroVo.ProxyPlatform;
using TorroVo.License;
using TorroVo.Users;
using HA;

namespace TorroVo.RestServer
{
    class Mapping
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public Task StartAsync()
        {
            Mapper.Initialize(cfg =>
            {
                // Add mapping configuration here (for example: map the name from the db to "name" in the json)
                cfg.CreateMap<LyncUser, UserResponse>();
                cfg.CreateMap<ExchMwi, ExchMwiResponse>();
                cfg.CreateMap<UserMwiCounters, MwiCountersResponse>();
                cfg.CreateMap<LyncUser, UserMwiResponse>();
                cfg.CreateMap<LicenseManager, LicenseUsageResponse>();
                // The entry is built only through its constructor from SipUri and Extension.
                // Ignoring all members stops AutoMapper from setting properties afterwards and
                // keeps validation from demanding a source for each one.
                cfg.CreateMap<UserDto, LyncUserFileEntry>().ConstructUsing(x => new LyncUserFileEntry(x.SipUri, x.Extension)).ForAllMembers(x => x.Ignore());
                cfg.CreateMap<HaEntry, HaEntryResponse>();
                cfg.CreateMap<ProxyInfo, OutboundProxyDetailsResponse>();
            });

            try
            {
                // This asserts if the mapping is not valid
                Mapper.Configuration.AssertConfigurationIsValid();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Automapper initialization error");
                throw;
            }

            return Task.FromResult(true);
        }

        public Task StopAsync()
        {
            return Task.FromResult(true);
        }
    }
}
