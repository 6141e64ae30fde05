/*
 * Fills an MvvmCross dictionary text provider from JSON files read through the IFileService
 * resolved from the IoC container. Both loaders read a file and hand its text to LoadJsonFromText,
 * which stores each pair under the given namespace and type keys. The async loader traces null
 * content, while the sync loader skips null or empty content without a trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using Newtonsoft.Json;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Xamarin.Essentials;

namespace Tortenix.Core.ApplicationObjects
{
    public class LocalTextProvider : MvxDictionaryTextProvider, IMvxJsonDictionaryTextLoader
    {
        public LocalTextProvider(bool maskErrors = true)
            : base(maskErrors)
        {
        }

        public async Task LoadJsonFromResourceAsync(string namespaceKey, string typeKey, string resourcePath)
        {
            var rawJson = await Mvx.IoCProvider.Resolve<IFileService>().GetFileContentAsync(resourcePath);

            // Only null counts as missing here, so an empty string still goes on to parsing.
            if (rawJson != null)
            {
                LoadJsonFromText(namespaceKey, typeKey, rawJson);
            }
            else
            {
                Trace.Info("Json Language-File konnte nicht geladen werden " + resourcePath, "LoadJsonFromResourceAsync");
            }
        }

        public void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
        {
            var rawJson = Mvx.IoCProvider.Resolve<IFileService>().GetFileContent(resourcePath);

            if (!string.IsNullOrEmpty(rawJson))
            {
                LoadJsonFromText(namespaceKey, typeKey, rawJson);
            }
        }

        /// <summary>
        /// The JSON must be one flat object of string values; for example {"A":"x","B":"y"} adds
        /// keys A and B under the same namespace and type, replacing any values already stored for
        /// those keys.
        /// </summary>
        public void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
        {
            var sd = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawJson);

            foreach (var kvp in sd)
            {
                AddOrReplace(namespaceKey, typeKey, kvp.Key, kvp.Value);
            }
        }
    }
}
