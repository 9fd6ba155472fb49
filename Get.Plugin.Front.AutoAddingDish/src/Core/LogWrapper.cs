/*
 * Forwards each IPluginLogger call unchanged to the ILog given at construction; Error without an
 * exception passes null as the exception.
 */
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Resto.Front.Api;
using System;

namespace Get.Plugin.Front.AutoAddingDish.Core
{
    /// <summary>
    /// Writes the plugin's log to the host's log.
    /// </summary>
    public class LogWrapper : IPluginLogger
    {
        private readonly ILog _log;

        /// <summary>
        /// The log is stored as given, so a null one fails only at the first logging call.
        /// </summary>
        public LogWrapper(ILog log)
        {
            _log = log;
        }

        public void Info(string text) => _log.Info(text);

        public void Warn(string text) => _log.Warn(text);

        public void Error(string text) => _log.Error(text, null);

        public void Error(string text, Exception exception) => _log.Error(text, exception);
    }
}
