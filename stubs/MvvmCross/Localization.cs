// Replacement of MvvmCross (MvvmCross.Localization, MvvmCross.Plugin.JsonLocalization): texts by namespace, type and key.
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public class MvxDictionaryTextProvider : IMvxTextProvider
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
        private readonly bool maskErrors;

        public MvxDictionaryTextProvider(bool maskErrors)
        {
            this.maskErrors = maskErrors;
        }

        public void AddOrReplace(string namespaceKey, string typeKey, string name, string value)
        {
            entries[MakeKey(namespaceKey, typeKey, name)] = value;
        }

        /// <summary>A missing key gives "namespace.type.name" when errors are masked, otherwise it throws.</summary>
        public string GetText(string namespaceKey, string typeKey, string name)
        {
            var key = MakeKey(namespaceKey, typeKey, name);
            if (entries.TryGetValue(key, out var value))
            {
                return value;
            }
            if (maskErrors)
            {
                return key;
            }
            throw new KeyNotFoundException("Text not found: " + key);
        }

        private static string MakeKey(string namespaceKey, string typeKey, string name) => $"{namespaceKey}.{typeKey}.{name}";
    }

    /// <summary>Reads texts from the IMvxTextProvider registered in IoC at the time of the call.</summary>
    public class MvxLanguageBinder
    {
        private readonly string namespaceName;
        private readonly string typeName;

        public MvxLanguageBinder(string namespaceName, string typeName)
        {
            this.namespaceName = namespaceName;
            this.typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            return Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(namespaceName, typeName, entryKey);
        }
    }

    /// <summary>Converts a language binder, with the key as parameter, to its text.</summary>
    public class MvxLanguageConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((MvxLanguageBinder)value).GetText((string)parameter);
        }
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    using MvvmCross.Localization;

    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }

        void LoadResources(string whichLocalizationFolder);
    }

    public interface IMvxJsonDictionaryTextLoader
    {
        void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);

        void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson);
    }
}
