// Stand-in for the ABP framework (Volo.Abp.SettingManagement): global settings kept in memory.
using System.Collections.Concurrent;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        Task<string> GetOrNullGlobalAsync(string name);

        Task SetGlobalAsync(string name, string value);
    }

    public class SettingManager : ISettingManager, ISingletonDependency
    {
        /// <summary>
        /// Held in memory only and lost on restart, whereas ABP's SettingManager stores values
        /// persistently.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _globalSettings = new();

        public Task<string> GetOrNullGlobalAsync(string name) =>
            Task.FromResult(_globalSettings.GetValueOrDefault(name));

        public Task SetGlobalAsync(string name, string value)
        {
            _globalSettings[name] = value;
            return Task.CompletedTask;
        }
    }
}
