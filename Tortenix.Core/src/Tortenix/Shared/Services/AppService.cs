/*
 * Works out which licence the app runs under, then builds the app's display name, company suffix,
 * title and bundle identifier from it. SetKunde reads a licence entry through the database service
 * resolved from the MvvmCross IoC container. It maps that entry's FirmaIntern text to a short key
 * and stores the key in AppSettings.Kunde, which GetKunde reads back. AppName and AppCompany
 * branch first on Constants.IsContainerApp and then, in the container app, on that stored key, so
 * they show whatever SetKunde last wrote. AppTitle joins the two, and AlleKunden is a separate
 * table pairing keys with licence names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using Xamarin.Essentials;

#pragma warning disable 1591

namespace Tortenix.Shared.Services
{
    /// <inheritdoc cref="IAppService" />
    public class AppService : IAppService
    {
        #region Lizennamen
        /// <summary>
        /// For the constants used in SetKunde's switch, the text must equal the stored FirmaIntern
        /// value exactly. Any change in spelling, spacing or case stops that licence from being
        /// recognised and sends it to the ALMEDEX fallback.
        /// </summary>
        private const string LiznameAva = "AVA AG Konzernrevision";
        private const string LiznameTorrarexBw = "neukauf Markt GmbH";
        private const string LiznameGarvivikSwAlt = "Garvivik Südwest GmbH & Co. KG";
        private const string LiznameGarvivikSwNeu = "Garvivik Rhein-Neckar";
        private const string LiznameGlobusAltBis200601 = "Globus Baumarkt";
        private const string LiznameGlobus = "Globus Fachmärkte GmbH & Co KG";
        private const string LiznameMisania = "Misania Handelsgesellschaft";
        private const string LiznameBrivalia = "Brivalia-Baumarkt AG";
        private const string LiznameTortavel = "Tortavel Stiftung & Co. KG";
        private const string LiznameTortavelTschechien = "Tortavel Ceská republika v.o.s";
        private const string LiznameVallarex = "Max Lüning GmbH & Co.KG";
        private const string LiznameMoebelMannAlt = "Ixritec Verwaltungsges. mbH";
        private const string LiznameMoebelMannNeu = "Mann Renmera GmbH";
        private const string LiznameObiAlt1 = "DHH Deutsche Heimwerkermarkt";
        private const string LiznameObiAlt2 = "Deutsche Heimwerkermarkt";
        private const string LiznameObiAlt3 = "OBI Audit GmbH";
        private const string LiznameObiNeu = "PELNORIX AUDIT GMBH";
        private const string LiznameObiRob = "OBI FC";
        private const string LiznameRatio = "Ratio Handel GmbH & Co. KG";
        private const string LiznamePelriro = "Pelriro Zentral AG";
        private const string LiznameSolvonor = "Dirk Solvonor KG";
        private const string LiznameZalletro = "Beispiel, Erika";
        private const string LiznameTalbevan = "Talbevan Modemarkt GmbH & CoKG";
        private const string LiznamePelnorix = "Pelnorix Auditing Services";
        private const string LiznameZenlafen = "zenlafen... Revision";
        private const string LiznameToom = "toom";
        private const string LiznamePraktiker = "Praktiker Bau- u. Heimw. AG";
        private const string LiznameZendetecAlt1 = "Deutsche Zendetec";
        private const string LiznameZendetec = "Zendetec GmbH";
        private const string LiznameRalmetra = "J. Bünting";
        private const string LiznamePorta = "Porta Möbel GmbH";
        private const string LiznameNetto = "Netto Marken-Discount";
        private const string LiznameJalvaRa = "s.Oliver Bernd Freier";
        private const string LiznameMinovik = "Christoph Minovik GmbH";
        private const string LiznameRalnoto = "bon prix";
        private const string LiznameDepot = "Soltevex Deco Company GmbH";
        private const string LiznameHellweg = "Hellweg - Die Profibaumärkte";
        private const string LiznameTorrarexMinden = "TORRAREX Minden-Hannover mbH";
        private const string LiznameEPlus = "E-Plus Mobilfunk GmbH & Co.KG";
        private const string LiznameFutterhaus = "Das Futterhaus";
        private const string LiznameElbetia = "SCHUM ELBETIA";
        private const string LiznameGartevex = "Gartevex AG";
        private const string LiznameFitnessFirst = "Fitness First";
        private const string LiznameLorlenia = "Lorlenia/Telrobex";
        private const string LiznameMbsBaumarkt = "MBS Baumarkt Service GmbH";
        private const string LiznamePenny = "Penny";
        private const string LiznameTelvonia = "Telvonia";
        private const string LiznameLanveFen = "LanveFen Retail";
        private const string LiznameFendelix = "FendeLix Textilien";
        private const string LiznameTedi = "TEDi GmbH & Co. KG";
        private const string LiznameManor = "MANOR AG";
        private const string LiznameFreyUndPelrevik = "Frey & Pelrevik - W. Syrovel";
        private const string LiznameMoebelMartin = "Möbel Martin";
        private const string LiznameZeus = "ZEUS GmbH & Co. KG";

        private const string LiznameBelnovan = "Belnovan Warenhaus GmbH";
        private const string LiznameIxtedex = "Ixtedex automobile AG";
        private const string LiznameBartelsSeltezo = "Bartels-Seltezo Handelsges";
        private const string LiznameDalritia = "Dalritia Freizeit GmbH und Co. KG";
        private const string LiznameELVONIA = "ELVONIA";
        #endregion

        /// <summary>
        /// The dictionary maps each customer key to its licence company name. A new dictionary is
        /// built on every read, so callers may not mutate or cache-compare it. Penny, Telvonia and
        /// ELVONIA use the licence name itself as the key.
        /// </summary>
        public ReadOnlyDictionary<string, string> AlleKunden =>
            new ReadOnlyDictionary<string, string>(new Dictionary<string, string>
        {
            {"Ava", LiznameAva},
            {"TorrarexBw", LiznameTorrarexBw},
            {"GarvivikSwAlt", LiznameGarvivikSwAlt},
            {"GarvivikSwNeu", LiznameGarvivikSwNeu},
            {"GlobusAltBis200601", LiznameGlobusAltBis200601},
            {"Globus", LiznameGlobus },
            {"Misania", LiznameMisania },
            {"Brivalia", LiznameBrivalia },
            {"Tortavel", LiznameTortavel },
            {"TortavelTschechien", LiznameTortavelTschechien },
            {"Vallarex", LiznameVallarex },
            {"MoebelMannAlt", LiznameMoebelMannAlt },
            {"MoebelMannNeu", LiznameMoebelMannNeu },
            {"ObiAlt1", LiznameObiAlt1 },
            {"ObiAlt2", LiznameObiAlt2 },
            {"ObiAlt3", LiznameObiAlt3 },
            {"ObiNeu", LiznameObiNeu },
            {"ObiRob", LiznameObiRob },
            {"Ratio", LiznameRatio },
            {"Pelriro", LiznamePelriro },
            {"Solvonor", LiznameSolvonor },
            {"Zalletro", LiznameZalletro },
            {"Talbevan", LiznameTalbevan },
            {"Pelnorix", LiznamePelnorix },
            {"Zenlafen", LiznameZenlafen },
            {"Toom", LiznameToom },
            {"Praktiker", LiznamePraktiker },
            {"ZendetecAlt1", LiznameZendetecAlt1 },
            {"Zendetec", LiznameZendetec },
            {"Ralmetra", LiznameRalmetra },
            {"Porta", LiznamePorta },
            {"Netto", LiznameNetto },
            {"JalvaRa", LiznameJalvaRa },
            {"Minovik", LiznameMinovik },
            {"Ralnoto", LiznameRalnoto },
            {"Depot", LiznameDepot },
            {"Hellweg", LiznameHellweg },
            {"TorrarexMinden", LiznameTorrarexMinden },
            {"EPlus", LiznameEPlus },
            {"Futterhaus", LiznameFutterhaus },
            {"ElbeTia", LiznameElbetia },
            {"Gartevex", LiznameGartevex },
            {"FitnessFirst", LiznameFitnessFirst },
            {"Lorlenia", LiznameLorlenia },
            {"MbsBaumarkt", LiznameMbsBaumarkt },
            {LiznamePenny, LiznamePenny},
            {LiznameTelvonia, LiznameTelvonia },
            {"LanveFen", LiznameLanveFen },
            {"Fendelix", LiznameFendelix },
            {"Tedi", LiznameTedi },
            {"Manor", LiznameManor },
            {"FreyUndPelrevik", LiznameFreyUndPelrevik },
            {"MoebelMartin", LiznameMoebelMartin },
            {"Zeus", LiznameZeus },
            {"Belnovan", LiznameBelnovan },
            {"Ixtedex", LiznameIxtedex },
            {"BartelsSeltezo", LiznameBartelsSeltezo },
            {"Dalritia", LiznameDalritia },
            {LiznameELVONIA, LiznameELVONIA}
        });

        /// <summary>
        /// The result depends on both the build flag and the stored key. Outside the container app
        /// it is fixed. Inside it, three keys get their own name, and every other key, including
        /// ALMEDEX and an unset value, gets the default.
        /// </summary>
        public string AppName
        {
            get
            {
                // A switch on a bool leaves only true for the default branch, so default here
                // means the container app.
                switch (Constants.IsContainerApp)
                {
                    case false:
                        return "Audit mobile";

                    default:
                        // A null or unrecognised key matches no case label and ends in the default
                        // name instead of throwing.
                        switch (GetKunde())
                        {
                            case "Belnovan":
                                return "IAS-KAR";
                            case "Talbevan":
                                return "Check-it-easy";
                            case "Metro":
                                return "Audit mobile Metro";
                            default:
                                return "Audit mobile";
                        }
                }
            }
        }

        /// <summary>
        /// Produces the short suffix that AppTitle appends. It is a fixed value outside the
        /// container app and is looked up from the stored key inside it.
        /// </summary>
        public string AppCompany
        {
            get
            {
                switch (Constants.IsContainerApp)
                {
                    case false:
                        return "ALMEDEX";

                    default:
                        // Case labels must match the exact keys SetKunde stores, for example
                        // "FENDELIX" in upper case. Unmatched keys give an empty suffix, which
                        // AppTitle then omits.
                        switch (GetKunde())
                        {
                            case "BartelsSeltezo":
                                return "BL";
                            case "Depot":
                                return "GDC";
                            case "FENDELIX":
                                return "SM1211";
                            case "Minovik":
                                return "KASIA";
                            case "LanveFen":
                                return "LST";
                            // SetKunde stores the licence name itself as the key for this licence,
                            // so the case label uses the same constant rather than a short
                            // literal.
                            case LiznamePenny:
                                return "PY";
                            case "Tedi":
                                return "TED";
                            case "Ixtedex":
                                return "TIE";
                            case "Zendetec":
                                return "W.A.S.";
                            case "Zeus":
                                return "HE";
                            // "ALMEDEX" is the fallback key from SetKunde, so the container app
                            // with no recognised licence shows this suffix.
                            case "ALMEDEX":
                                return "ALMEDEX";
                            case "TEST":
                                return "TEST";
                            case "Roller":
                                return "ROL";
                            case "Metro":
                                return "Metro";
                            default:
                                return "";
                        }
                }
            }
        }

        /// <summary>
        /// Only the build flag decides the identifier; the stored key has no effect. Every licence
        /// in the container app therefore shares one identifier.
        /// </summary>
        public string AppIdentifier
        {
            get
            {
                switch (Constants.IsContainerApp)
                {
                    case false:
                        return "com.almedex.auditmobile.almedex";

                    default:
                        return "com.almedex.auditmobile";
                }
            }
        }

        /// <summary>
        /// Reads AppName and AppCompany through the IAppService registered in the MvvmCross IoC
        /// container, resolving it anew for each of the up to three reads. A space is added only
        /// when the company is non-empty. Example: outside the container app, "Audit mobile" and
        /// "ALMEDEX" give "Audit mobile ALMEDEX". In the container app the key Talbevan gives
        /// "Check-it-easy" with an empty company, so the title has no trailing space.
        /// </summary>
        public string AppTitle => MvvmCross.Mvx.IoCProvider.Resolve<IAppService>().AppName +
                                  (string.IsNullOrEmpty(MvvmCross.Mvx.IoCProvider.Resolve<IAppService>().AppCompany)
                                      ? ""
                                      : " " + MvvmCross.Mvx.IoCProvider.Resolve<IAppService>().AppCompany);

        /// <summary>
        /// Must run before AppName, AppCompany or AppTitle are read, since those switch on the
        /// stored AppSettings.Kunde. Outside the container app the key is always "ALMEDEX".
        /// </summary>
        public void SetKunde()
        {
            // Every branch below assigns kunde, so the single write at the end always stores a
            // value.
            string kunde;
            if (Constants.IsContainerApp)
            {
                // A null database service or a missing "Tortenix 4" licence entry both fall back to
                // "ALMEDEX".
                SyLiz sylizEntry = MvvmCross.Mvx.IoCProvider.Resolve<IDatabaseService>()?.GetSyLizByProgramm("Tortenix 4");
                if (sylizEntry == null)
                    kunde = "ALMEDEX";
                else
                {
                    // C# string switches compare ordinally and case-sensitively. A FirmaIntern
                    // that differs in any character, or is null, takes the default branch.
                    switch (sylizEntry.FirmaIntern)
                    {
                        // Only these thirteen licences get a key of their own. Other names listed
                        // in AlleKunden, such as the Dalritia constant, end in ALMEDEX here.
                        case LiznameIxtedex:
                            kunde = "Ixtedex";
                            break;
                        // The key equals the licence name, which keeps it in step with both the
                        // AlleKunden key and the AppCompany case label.
                        case LiznamePenny:
                            kunde = LiznamePenny;
                            break;
                        case LiznameTalbevan:
                            kunde = "Talbevan";
                            break;
                        case LiznameLanveFen:
                            kunde = "LanveFen";
                            break;
                        case LiznameZendetec:
                            kunde = "Zendetec";
                            break;
                        // This key is upper case, unlike the "Fendelix" key in AlleKunden;
                        // AppCompany matches on "FENDELIX", so both must change together.
                        case LiznameFendelix:
                            kunde = "FENDELIX";
                            break;
                        case LiznameTedi:
                            kunde = "Tedi";
                            break;
                        case LiznameDepot:
                            kunde = "Depot";
                            break;
                        case LiznameBelnovan:
                            kunde = "Belnovan";
                            break;
                        case LiznameMinovik:
                            kunde = "Minovik";
                            break;
                        case LiznameZeus:
                            kunde = "Zeus";
                            break;
                        case LiznameBartelsSeltezo:
                            kunde = "BartelsSeltezo";
                            break;
                        // AppCompany has no case for this key, so its suffix is empty and AppTitle
                        // is the default name alone.
                        case LiznameELVONIA:
                            kunde = LiznameELVONIA;
                            break;
                        default:
                            kunde = "ALMEDEX";
                            break;
                    }
                }
            }
            else
                kunde = "ALMEDEX";
            // The key goes into AppSettings rather than an instance field, so GetKunde and the App
            // properties see it from any instance. Calling SetKunde again overwrites it.
            AppSettings.Kunde = kunde;
        }

        /// <summary>
        /// Returns the stored key without checking it. Before the first SetKunde call it is
        /// whatever AppSettings.Kunde already holds.
        /// </summary>
        public string GetKunde()
        {
            return AppSettings.Kunde;
        }
    }
}
