/*
 * Runs as a scheduled task that deletes every IDTable mapping stored under the hub entity
 * identifier prefix. Its dependencies are either resolved from the service locator by the
 * parameterless constructor or passed in directly. Run first checks that every dependency is
 * present. It then lists the entries for the prefix and removes and logs them one by one. Any
 * exception ends the run and is logged, so entries already removed stay removed.
 */
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data.IDTables;
using Sitecore.DependencyInjection;
using Sitecore.Diagnostics;
using System;
using System.Linq;

namespace Sitecore.Connector.CMP.Tasks
{
    public class CleanupIDTableEntries
    {
        /// <summary>
        /// These fields are static, so constructing any instance replaces them for every instance.
        /// Only _logger belongs to each instance.
        /// </summary>
        private static CmpSettings _cmpSettings;
        private static SitecoreHelper _sitecoreHelper;
        private static IDTableProvider _idTableProvider;

        private BaseLog _logger { get; }

        public CleanupIDTableEntries()
        {
            var serviceProvider = ServiceLocator.ServiceProvider.GetService<IServiceProvider>();
            var factory = serviceProvider.GetService<BaseFactory>();
            var idTableProvider = factory.CreateObject(serviceProvider.GetService<CmpSettings>().IDTableName, true);

            _cmpSettings = serviceProvider.GetService<CmpSettings>();
            _sitecoreHelper = serviceProvider.GetService<SitecoreHelper>();
            // The 'as' cast yields null if the created object is not an IDTableProvider. Run's
            // assertion then reports it.
            _idTableProvider = idTableProvider as IDTableProvider;
            _logger = new Diagnostics.DefaultLog();
        }

        public CleanupIDTableEntries(BaseLog logger, CmpSettings settings, SitecoreHelper sitecoreHelper, IDTableProvider idTableProvider)
        {
            _cmpSettings = settings;
            _sitecoreHelper = sitecoreHelper;
            _idTableProvider = idTableProvider;
            _logger = logger;
        }

        public void Run()
        {
            try
            {
                // The assertions sit inside the try, so a missing dependency is logged rather than
                // thrown to the scheduler.
                Assert.IsNotNull(_cmpSettings, "CmpSettings should not be null.");
                Assert.IsNotNull(_sitecoreHelper, "SitecoreHelper should not be null.");
                Assert.IsNotNull(_idTableProvider, "IDTableProvider should not be null.");

                _logger.Info($"{_cmpSettings.LogMessageTitle} Scheduled Agent Starting: RemoveEntryFromIDTable > Run", this);

                var entries = _sitecoreHelper.GetEntriesFromIDTableByPrefix(_cmpSettings.TableIDEntryCmpEntityIdentifierPrefix);

                _logger.Info($"{_cmpSettings.LogMessageTitle} {entries.Count()} entries are retrieved", this);

                foreach (var entry in entries)
                {
                    // Each removal uses the same prefix together with the entry's key.
                    _sitecoreHelper.RemoveEntryFromIDTable(_cmpSettings.TableIDEntryCmpEntityIdentifierPrefix, entry.Key);
                    _logger.Info($"{_cmpSettings.LogMessageTitle} The entry with Key: {entry.Key} is removed.", this);
                }
            }
            catch (Exception ex)
            {
                // Only the message and exception are logged, and the loop does not resume after a
                // failure.
                _logger.Error(ex.Message, ex, this);
            }
        }
    }
}
