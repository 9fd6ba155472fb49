/*
 * Declares plugin logging: info, warning, and error with or without an exception.
 */
using System;

namespace Get.Plugin.Front.AutoAddingDish.Interfaces
{
    public interface IPluginLogger
    {
        void Info(string text);
        void Warn(string text);
        void Error(string text);
        void Error(string text, Exception exception);
    }
}
