/*
 * Works out which customer edition the app runs as, and derives the shown name, company code,
 * package identifier and title from it. SetKunde reads the "Tortenix 4" licence through the
 * database service, matches its FirmaIntern text against the licence-name constants and stores a
 * short key in AppSettings.Kunde. GetKunde returns that stored key, and AppName and AppCompany
 * switch on it, so SetKunde has to run before those properties reflect the licence. When
 * Constants.IsContainerApp is false, SetKunde, AppName, AppCompany and AppIdentifier ignore the
 * licence and use fixed values. AlleKunden exposes the whole key-to-licence-name table.
 */
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross;
using Tortenix.Core.Utils;

namespace Tortenix.Shared.Services
{
    /// <summary>
    /// Keeps no instance state of its own: the customer key lives in AppSettings.Kunde, so every
    /// instance reads and writes the same value.
    /// </summary>
    public class AppService : IAppService
    {
        /// <summary>
        /// Each constant holds the exact licence text that SetKunde compares with FirmaIntern. Only
        /// the constants named in that switch change the stored key; the others appear only in
        /// AlleKunden.
        /// </summary>
        private const string LiznameAva = "AVA AG Konzernrevision";
        private const string LiznameTorrarexBw = "mimevo Markt GmbH";
        private const string LiznameGarvivikSwAlt = "Garvivik Südwest GmbH & Co. KG";
        private const string LiznameGarvivikSwNeu = "Garvivik Rhein-Neckar";
        private const string LiznameJalnotecAltBis200601 = "Jalnotec Baumarkt";
        private const string LiznameJalnotec = "Jalnotec Fachmärkte GmbH & Co KG";
        private const string LiznameMisania = "Misania Handelsgesellschaft";
        private const string LiznameBrivalia = "Brivalia-Baumarkt AG";
        private const string LiznameTortavel = "Tortavel Stiftung & Co. KG";
        private const string LiznameTortavelTschechien = "Tortavel Ceská republika v.o.s";
        private const string LiznameVallarex = "Max Garrolin GmbH & Co.KG";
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
        private const string LiznameZalletro = "Beispiel, Anna";
        private const string LiznameTalbevan = "Talbevan Modemarkt GmbH & CoKG";
        private const string LiznamePelnorix = "Pelnorix Auditing Services";
        private const string LiznameZenlafen = "zenlafen... Revision";
        private const string LiznameToom = "toom";
        private const string LiznamePeltedor = "Peltedor Bau- u. Heimw. AG";
        private const string LiznameZendetecAlt1 = "Deutsche Zendetec";
        private const string LiznameZendetec = "Zendetec GmbH";
        private const string LiznameRalmetra = "J. Garvetix";
        private const string LiznamePorta = "Porta Möbel GmbH";
        private const string LiznameNetto = "Netto Marken-Discount";
        private const string LiznameSOliver = "s.Oliver Bernd Freier";
        private const string LiznameMinovik = "Christoph Minovik GmbH";
        private const string LiznameRalnoto = "bon prix";
        private const string LiznameDepot = "Gries Deco Company GmbH";
        private const string LiznameTalvolix = "Talvolix - Die Profibaumärkte";
        private const string LiznameTorrarexMinden = "TORRAREX Minden-Hannover mbH";
        private const string LiznameRalraRex = "E-Plus Mobilfunk GmbH & Co.KG";
        private const string LiznameDorlelio = "Das Dorlelio";
        private const string LiznameElbetia = "ZALREREN ELBETIA";
        private const string LiznameGartevex = "Gartevex AG";
        private const string LiznameFitnessFirst = "Fitness First";
        private const string LiznameLorlenia = "Lorlenia/Telrobex";
        private const string LiznameMbsBaumarkt = "MBS Baumarkt Service GmbH";
        private const string LiznamePenny = "Penny";
        private const string LiznameTelvonia = "Telvonia";
        private const string LiznameLsTravel = "LS Travel Retail";
        private const string LiznameFendelix = "FendeLix Textilien";
        private const string LiznameTordavo = "TordaVo GmbH & Co. KG";
        private const string LiznameManor = "MANOR AG";
        private const string LiznameFreyUndPelrevik = "Frey & Pelrevik - W. Syrovel";
        private const string LiznameMoebelMartin = "Möbel Martin";
        private const string LiznameZeus = "ZEUS GmbH & Co. KG";
        private const string LiznameBelnovan = "Belnovan Warenhaus GmbH";
        private const string LiznameIxtedex = "Ixtedex automobile AG";
        private const string LiznameIxratraSeltezo = "Ixratra-Seltezo Handelsges";
        private const string LiznameDalritia = "Dalritia Freizeit GmbH und Co. KG";
        private const string LiznameELVONIA = "ELVONIA";

        /// <summary>
        /// A new dictionary and wrapper are built on every read, so callers never share an
        /// instance. Keys must stay unique or the initializer throws ArgumentException at runtime.
        /// Most keys are short names, but LiznamePenny, LiznameTelvonia and LiznameELVONIA map to
        /// themselves.
        /// </summary>
        public ReadOnlyDictionary<string, string> AlleKunden => new ReadOnlyDictionary<string, string>(
            new Dictionary<string, string>
            {
                {"Ava", LiznameAva},
                {"TorrarexBw", LiznameTorrarexBw},
                {"GarvivikSwAlt", LiznameGarvivikSwAlt},
                {"GarvivikSwNeu", LiznameGarvivikSwNeu},
                {"JalnotecAltBis200601", LiznameJalnotecAltBis200601},
                {"Jalnotec", LiznameJalnotec},
                {"Misania", LiznameMisania},
                {"Brivalia", LiznameBrivalia},
                {"Tortavel", LiznameTortavel},
                {"TortavelTschechien", LiznameTortavelTschechien},
                {"Vallarex", LiznameVallarex},
                {"MoebelMannAlt", LiznameMoebelMannAlt},
                {"MoebelMannNeu", LiznameMoebelMannNeu},
                {"ObiAlt1", LiznameObiAlt1},
                {"ObiAlt2", LiznameObiAlt2},
                {"ObiAlt3", LiznameObiAlt3},
                {"ObiNeu", LiznameObiNeu},
                {"ObiRob", LiznameObiRob},
                {"Ratio", LiznameRatio},
                {"Pelriro", LiznamePelriro},
                {"Solvonor", LiznameSolvonor},
                {"Zalletro", LiznameZalletro},
                {"Talbevan", LiznameTalbevan},
                {"Pelnorix", LiznamePelnorix},
                {"Zenlafen", LiznameZenlafen},
                {"Toom", LiznameToom},
                {"Peltedor", LiznamePeltedor},
                {"ZendetecAlt1", LiznameZendetecAlt1},
                {"Zendetec", LiznameZendetec},
                {"Ralmetra", LiznameRalmetra},
                {"Porta", LiznamePorta},
                {"Netto", LiznameNetto},
                {"SOliver", LiznameSOliver},
                {"Minovik", LiznameMinovik},
                {"Ralnoto", LiznameRalnoto},
                {"Depot", LiznameDepot},
                {"Talvolix", LiznameTalvolix},
                {"TorrarexMinden", LiznameTorrarexMinden},
                {"RalraRex", LiznameRalraRex},
                {"Dorlelio", LiznameDorlelio},
                {"ElbeTia", LiznameElbetia},
                {"Gartevex", LiznameGartevex},
                {"FitnessFirst", LiznameFitnessFirst},
                {"Lorlenia", LiznameLorlenia},
                {"MbsBaumarkt", LiznameMbsBaumarkt},
                {LiznamePenny, LiznamePenny},
                {LiznameTelvonia, LiznameTelvonia},
                {"LsTravel", LiznameLsTravel},
                {"Fendelix", LiznameFendelix},
                {"Tordavo", LiznameTordavo},
                {"Manor", LiznameManor},
                {"FreyUndPelrevik", LiznameFreyUndPelrevik},
                {"MoebelMartin", LiznameMoebelMartin},
                {"Zeus", LiznameZeus},
                {"Belnovan", LiznameBelnovan},
                {"Ixtedex", LiznameIxtedex},
                {"IxratraSeltezo", LiznameIxratraSeltezo},
                {"Dalritia", LiznameDalritia},
                {LiznameELVONIA, LiznameELVONIA}
            });


        public string AppName
        {
            get
            {
                // A non-container build always gets the default name, whatever key is stored.
                if (!Constants.IsContainerApp)
                    return "Audit mobile";
                else
                {
                    // The cases compare the stored key exactly and case-sensitively. Any key
                    // without a case, including the default key SetKunde writes, gets the default
                    // name.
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



        public string AppCompany
        {
            get
            {
                // The short company code is only chosen per customer in the container build.
                // AppTitle appends it after the name.
                if (Constants.IsContainerApp)
                {
                    switch (GetKunde())
                    {
                        case "IxratraSeltezo":
                            return "BL";
                        case "Depot":
                            return "GDC";
                        // This upper-case text matches only because SetKunde writes the same
                        // spelling for that licence. The "Fendelix" key from AlleKunden would fall
                        // to the default.
                        case "FENDELIX":
                            return "SM1211";
                        case "Minovik":
                            return "KASIA";
                        case "LsTravel":
                            return "LST";
                        // This case uses the licence-name constant, while SetKunde writes a
                        // literal with the same text. Changing the constant alone would stop this
                        // case from matching.
                        case LiznamePenny:
                            return "PY";
                        case "Tordavo":
                            return "TED";
                        case "Ixtedex":
                            return "TIE";
                        case "Zendetec":
                            return "W.A.S.";
                        case "Zeus":
                            return "HE";
                        case "ALMEDEX":
                            return "ALMEDEX";
                        case "TEST":
                            return "TEST";
                        case "Roller":
                            return "ROL";
                        case "Metro":
                            return "Metro";
                        default:
                            // An unmatched key yields an empty code, so AppTitle shows the name
                            // with no suffix.
                            return "";
                    }
                }
                else
                    return "ALMEDEX";
            }
        }


        public string AppIdentifier
        {
            get
            {
                // The non-container build uses the longer package identifier. The container build
                // uses the shared base identifier for every customer.
                if (!Constants.IsContainerApp)
                {
                    return "com.almedex.auditmobile.almedex";
                }
                else
                    return "com.almedex.auditmobile";
            }
        }

        /// <summary>
        /// Name and code come from whatever IAppService the container resolves, not necessarily
        /// from this instance.
        /// </summary>
        public string AppTitle
        {
            get
            {
                // The container is resolved up to three times, once each for AppName and
                // AppCompany and once more for the code in the suffix. The code is added with a
                // single space only when it is non-empty. For example, name "N" with code "" gives
                // "N", and with code "C" gives "N C".
                return $"{Mvx.IoCProvider.Resolve<IAppService>().AppName}{(string.IsNullOrEmpty(Mvx.IoCProvider.Resolve<IAppService>().AppCompany) ? "" : " " + Mvx.IoCProvider.Resolve<IAppService>().AppCompany)}";
            }
        }

        /// <summary>
        /// Writes the customer key into AppSettings.Kunde, which AppName, AppCompany and GetKunde
        /// then read. Calling it again repeats the lookup and overwrites the previous key.
        /// </summary>
        public void SetKunde()
        {
            if (Constants.IsContainerApp)
            {
                // The ?. yields null when no database service resolves. That case, and a missing
                // "Tortenix 4" licence, both fall back to "ALMEDEX".
                Tortenix.Core.Database.Tables.SyLiz lizenz = Mvx.IoCProvider.Resolve<IDatabaseService>()?.GetSyLizByProgramm("Tortenix 4");

                if (lizenz == null)
                {
                    AppSettings.Kunde = "ALMEDEX";
                }
                else
                {
                    // Matching is exact and case-sensitive on FirmaIntern, so a licence name
                    // differing in spacing, punctuation or case falls through to "ALMEDEX". Only
                    // the constants listed here select their own edition.
                    switch (lizenz.FirmaIntern)
                    {
                        // Trace: FirmaIntern equal to LiznameIxtedex stores "Ixtedex", which
                        // AppCompany maps to "TIE". AppName has no case for it, so it shows the
                        // default name.
                        case LiznameIxtedex:
                            AppSettings.Kunde = "Ixtedex";
                            break;
                        case LiznamePenny:
                            AppSettings.Kunde = "Penny";
                            break;
                        case LiznameTalbevan:
                            AppSettings.Kunde = "Talbevan";
                            break;
                        case LiznameLsTravel:
                            AppSettings.Kunde = "LsTravel";
                            break;
                        case LiznameZendetec:
                            AppSettings.Kunde = "Zendetec";
                            break;
                        case LiznameFendelix:
                            // This writes the upper-case "FENDELIX", not the "Fendelix" key used in
                            // AlleKunden. AppCompany's switch compares against this exact string,
                            // so both must be changed together.
                            AppSettings.Kunde = "FENDELIX";
                            break;
                        case LiznameTordavo:
                            AppSettings.Kunde = "Tordavo";
                            break;
                        case LiznameDepot:
                            AppSettings.Kunde = "Depot";
                            break;
                        case LiznameBelnovan:
                            AppSettings.Kunde = "Belnovan";
                            break;
                        case LiznameMinovik:
                            AppSettings.Kunde = "Minovik";
                            break;
                        case LiznameZeus:
                            AppSettings.Kunde = "Zeus";
                            break;
                        case LiznameIxratraSeltezo:
                            AppSettings.Kunde = "IxratraSeltezo";
                            break;
                        // This key is the licence text itself, matching the self-mapped entry in
                        // AlleKunden, so AppName and AppCompany fall to their defaults for it.
                        case LiznameELVONIA:
                            AppSettings.Kunde = LiznameELVONIA;
                            break;
                        // Any licence text not listed above, including an empty or null
                        // FirmaIntern, gets the same default key as a missing licence.
                        default:
                            AppSettings.Kunde = "ALMEDEX";
                            break;
                    }
                }
            }
            else
            {
                // The non-container build skips the database lookup entirely.
                AppSettings.Kunde = "ALMEDEX";
            }
        }

        /// <summary>
        /// Returns the stored key unchanged. Until SetKunde runs in this session, this is whatever
        /// AppSettings already holds.
        /// </summary>
        public string GetKunde()
        {
            return AppSettings.Kunde;
        }
    }
}
