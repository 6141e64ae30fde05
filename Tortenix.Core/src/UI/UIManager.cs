namespace Tortenix.Core.UI
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MvvmCross;
    using MvvmCross.Localization;
    using MvvmCross.Plugin.JsonLocalization;
    using MvvmCross.Plugin.Messenger;
    using Tortenix.Core.ApplicationObjects;
    using Tortenix.Core.Database.Tables;
    using Tortenix.Core.Extensions;
    using Tortenix.Core.Services.Interfaces;
    using Tortenix.Core.Services.Messages;
    using Tortenix.Core.Utils;
    using static Tortenix.Core.Utils.Enums;

    public sealed class UIManager
    {
        /// <summary>
        /// Gets the one and only instance of this class with a thread save implementation.
        /// </summary>
        public static UIManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new UIManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// volatile makes the double-checked lock publish a fully constructed instance to other
        /// threads.
        /// </summary>
        private static volatile UIManager instance = null;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Holds the most recent file captions so that they can be used as a basis for new texts or for exports.
        /// </summary>
        private List<UIElement> defaultCaptions;

        /// <summary>
        /// Holds the latest <see cref="TextProviderBuilder"/> instance. It contains all latest loaded
        /// <see cref="JsonLocalization"/> files.
        /// </summary>
        private TextProviderBuilder builder;

        /// <summary>
        /// The file service has the actual localization path.
        /// </summary>
        private IFileService fileService;

        /// <summary>
        /// Initializes a new singleton instance of the <see cref="UIManager"/> class.
        /// </summary>
        private UIManager()
        {
            // Resolved once at construction, so the file service must be registered before
            // Instance is first used.
            this.fileService = Mvx.IoCProvider.Resolve<IFileService>();
        }

        /// <summary>
        /// Loads all translations from the files into the UI.
        /// </summary>
        /// <param name="cultureID">The ID of the culture.</param>
        public async Task ReloadJsonFilesAsync(int cultureID)
        {
            IDatabaseService dBService = Mvx.IoCProvider.Resolve<IDatabaseService>();
            SK sk = dBService.GetSKById(cultureID);
            if (sk != null)
            {
                // Requires ReloadJsonFiles or ReinitTextProvider to have run first; builder is
                // null until then. An unknown culture id does nothing.
                await this.builder.LoadResourcesAsync(sk.Sprache);
            }
        }

        /// <summary>
        /// Reloads translation files and sets new TextProviderBuilder and text provider.
        /// </summary>
        /// <param name="cultureKey">The single right letter culture code.</param>
        public void ReloadJsonFiles(string cultureKey)
        {
            // A new builder replaces the old one, and both IoC singletons are re-registered so
            // later resolutions use the new texts.
            this.builder = new TextProviderBuilder(this.fileService.LocalizationDirectoryPath);
            this.builder.LoadResources(cultureKey.Trim());
            Mvx.RegisterSingleton<IMvxTextProvider>(this.builder.TextProvider);
            Mvx.RegisterSingleton<IMvxTextProviderBuilder>(this.builder);

            // Published only after the new provider is registered, so subscribers reading texts
            // get the new language.
            FireMessage(new UpdateLanguageMessage(this));
        }

        /// <summary>
        /// Same rebuild as ReloadJsonFiles but without UpdateLanguageMessage, so CaptionsManager
        /// can recover during a lookup without triggering UI updates.
        /// </summary>
        public void ReinitTextProvider(string cultureKey)
        {
            this.builder = new TextProviderBuilder(this.fileService.LocalizationDirectoryPath);
            this.builder.LoadResources(cultureKey.Trim());
            Mvx.RegisterSingleton<IMvxTextProvider>(this.builder.TextProvider);
            Mvx.RegisterSingleton<IMvxTextProviderBuilder>(this.builder);
        }

        /// <summary>
        /// This function creates the localization files once.
        /// 1. it loads the captions of every culture from the database and fills the gaps with the default captions.
        /// 2. it writes one localization file per culture.
        /// 3. it reloads the text provider for the given language.
        /// </summary>
        public async Task LoadCaptions(string language = "D")
        {
            TaskResult<bool> taskResult = new TaskResult<bool>();
            try
            {
                IDatabaseService dbService = Mvx.IoCProvider.Resolve<IDatabaseService>();
                IExcelParserService excelParser = Mvx.IoCProvider.Resolve<IExcelParserService>();

                // Defaults are loaded once per process and reused for every culture and every
                // later call.
                if (this.defaultCaptions == null)
                {
                    this.defaultCaptions = await excelParser.LoadDefaultUIElementsAsync();
                }

                // A null result means the culture table is empty; then only the "D" directory is
                // written.
                List<SK> cultures = dbService.GetAllSK();

                // empty table
                if (cultures != null)
                {
                    foreach (SK culture in cultures)
                    {
                        string resultstring = "{";
                        foreach (UIElement defaultElement in this.defaultCaptions)
                        {
                            // One database lookup per default element and culture, so the cost is
                            // elements times cultures.
                            UIElement captionElement = dbService.GetUIElementByObjName(defaultElement.ObjName, culture.ID);
                            if (captionElement == null)
                            {
                                // old server, fill with defaults
                                captionElement = defaultElement;
                                // The shared default element is changed in place, so its caption
                                // keeps the id of the last culture that used it; only the id is
                                // changed, and the default text stays.
                                captionElement.UICaption[0].IDSK = culture.ID;
                            }

                            string captionText = "unknown";

                            // A null or empty caption is written as "unknown" so every default key
                            // exists in each file.
                            if (!string.IsNullOrEmpty(captionElement.UICaption[0]?.Bezeichnung))
                            {
                                // Quotes and backslashes are escaped so the hand-built JSON stays
                                // parseable.
                                captionText = MaskCaption(captionElement.UICaption[0].Bezeichnung.Trim());
                            }

                            // Every entry ends with a comma, including the last, giving e.g.
                            // {"A":"x","B":"y",}; the reader must accept a trailing comma.
                            resultstring += "\"" + captionElement.ObjName.Trim() + "\":\"" + captionText + "\",";
                        }

                        resultstring += "}";
                        this.fileService.WriteFile(resultstring, "shared.json", this.fileService.GetCultureDirectory(culture.Sprache), true, false);
                    }
                }
                else
                {
                    string resultstring = "{";
                    foreach (UIElement defaultElement in this.defaultCaptions)
                    {
                        string captionText = "unknown";
                        if (!string.IsNullOrEmpty(defaultElement.UICaption[0]?.Bezeichnung))
                        {
                            captionText = MaskCaption(defaultElement.UICaption[0].Bezeichnung.Trim());
                        }

                        resultstring += "\"" + defaultElement.ObjName.Trim() + "\":\"" + captionText + "\",";
                    }

                    resultstring += "}";
                    this.fileService.WriteFile(resultstring, "shared.json", this.fileService.GetCultureDirectory("D"), true, false);
                }

                // Reloads only after all files are written, so the provider reads the new
                // captions.
                this.ReloadJsonFiles(language);
            }
            catch (System.Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            // Runs on success and failure; an empty taskResult marks success.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, false, true);
        }

        private static string MaskCaption(string input)
        {
            // Quotes are escaped first, producing \" sequences, which MaskBackslash then keeps as
            // escapes instead of doubling.
            return MaskBackslash(MaskDoubleQuotes(input));
        }

        private static string MaskBackslash(string input)
        {
            var usedEscapeSequenceList = new List<string>()
            {
                @"\b",
                @"\f",
                @"\n",
                @"\r",
                @"\t",
                @"\""",
            };

            var helperReplacmentList = new List<string>()
            {
                @"####################b",
                @"####################f",
                @"####################n",
                @"####################r",
                @"####################t",
                @"####################""",
            };

            // Existing escapes \b \f \n \r \t \" are swapped for placeholders, lone backslashes
            // doubled, then the escapes restored; e.g. C:\x becomes C:\\x while \n stays \n. Input
            // that already contains the placeholder text would be changed too.
            return input.Replace(usedEscapeSequenceList, helperReplacmentList).Replace(@"\", @"\\").Replace(helperReplacmentList, usedEscapeSequenceList);
        }

        private static string MaskDoubleQuotes(string input)
        {
            var doubleQuotes = new List<string>() { @"\""" };
            var doubleQuotesHelper = new List<string>() { @"####################""" };
            // Already escaped \" is kept and bare quotes become \"; e.g. a"b becomes a\"b.
            return input.Replace(doubleQuotes, doubleQuotesHelper).Replace(@"""", @"\""").Replace(doubleQuotesHelper, doubleQuotes);
        }

        /// <summary>
        /// Publish a message to the MessageHub.
        /// </summary>
        /// <param name="message">The message.</param>
        private static void FireMessage(MvxMessage message)
        {
            // Every subscriber gets the message.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(message);
        }
    }
}
