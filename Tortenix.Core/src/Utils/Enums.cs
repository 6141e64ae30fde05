/*
 * Declares the app's shared enumerations as types nested inside the Enums class, so callers either
 * qualify them (Enums.ErrorCode) or import them with a static using, as BaseResult does for
 * ErrorCode. Most enums give each member an explicit number, while a few (LanguageField,
 * UserReturnType, WoErstellt) let values count up from 0 in declaration order, so for those the
 * order of members is their numbering. Several FormNummer members share a number, and some enums
 * have no member for 0, which affects what a default or unset value reads as.
 */
using System;

namespace Tortenix.Core.Utils
{
    /// <summary>
    /// Enumerations shared by the app and by data exchanged with the server. The numeric values are
    /// stored and sent, so existing values must not be changed.
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// The class holds only nested types, so an instance carries no state and the enums are
        /// always reached through the type name.
        /// </summary>
        public Enums() { }

        /// <summary>
        /// Determines the Answertemplate
        /// </summary>
        public enum FragenTyp
        {
            /// <summary>
            /// FragenTyp runs from 0 to 5 without gaps, so default(FragenTyp) is Bewertung.
            /// </summary>
            Bewertung = 0,
            Zaehlung = 1,
            Entscheidung = 2,
            Kommentar = 3,
            TWM = 4,
            Fehler = 5
        }

        /// <summary>
        /// FormNummer has no member for 0, so default(FormNummer) matches no name and
        /// Enum.IsDefined returns false for it.
        /// </summary>
        public enum FormNummer
        {
            Administration = 1,
            /// <summary>
            /// Code that names Berechtigung is flagged as obsolete, but a stored 3 still converts
            /// to this member.
            /// </summary>
            [Obsolete]
            Berechtigung = 3,
            /// <summary>
            /// Benutzer and ProgBenutzer share the value 4. A value converted back to a name gives
            /// only one of them.
            /// </summary>
            Benutzer = 4,
            ProgBenutzer = 4,
            Anmeldemaske = 10,
            Passwort = 11,
            Stammdatenmaske = 12,
            Menu = 13,
            Optionen = 15,
            OptionenErfassung = 16,
            Auswahl = 18,
            Sprache = 19,
            /// <summary>
            /// Sprache and ProgSprachuebersetzung share 19, so ToString on 19 gives only one of the
            /// two names, and a switch cannot have separate case labels for both.
            /// </summary>
            ProgSprachuebersetzung = 19,
            Sprachdatenbank = 32,
            Abteilungen = 47,
            Filiale = 48,
            Prueftypen = 49,
            Revisoren = 50,
            FragenModul = 52,
            Textbausteine = 53,
            Vertriebslinien = 54,
            Umrechnungssysteme = 55,
            Prueflistenprototyp = 56,
            Prueflistenerstellung = 57,
            Ergebniserfassung = 58,
            Pruefbericht = 59,
            Betriebsvergleich = 60,
            Fragenvergleich = 61,
            Trendauswertung = 62,
            ImportFragen = 64,
            /// <summary>
            /// Source order does not set the numbers, so ImportAltdaten stays 63 even though it is
            /// listed after 64; Enum.GetValues returns members sorted by value.
            /// </summary>
            ImportAltdaten = 63,
            ExportFragen = 65,
            GruppierungFragen = 66,
            ProgFilialGruppierung = 67,
            DruckenGruppierung = 68,
            DruckenPrueflistenprototyp = 69,
            Verwendung = 70,
            KlassenAllgemein = 71,
            DruckenGruppierungAuswahl = 72,
            GruppenzuordnungFilialen = 73,
            FilialenStatistik = 74,
            GruppenzuordnungFragen = 75,
            Umrechnungstabelle = 77,
            Bewertungstabelle = 79,
            Bewertungssystem = 80,
            DruckenAnlageFragenstamm = 81,
            DruckenPruefliste = 82,
            DruckenPrueflisteTaeglich = 83,
            DruckenPrueflisteAnlage = 84,
            ErgebniserfassungAendern = 85,
            Vergangenheit = 86,
            Auswertung = 87,
            DruckenPruefbericht = 88,
            DruckenFragenvergleich = 89,
            DruckenTrendauswertung = 90,
            DruckenBetriebsvergleich = 91,
            ExportPruefungen = 92,
            ImportPruefungen = 93,
            LoeschePruefungen = 94,
            Reorganisation = 95,
            Erledigung = 96,
            PalmExport = 97,
            DruckenFragenstamm = 98,
            DruckenFragenstammAusdruck = 99,
            /// <summary>
            /// The numbers here are not in ascending order, so ranges cannot be checked with simple
            /// comparisons.
            /// </summary>
            test = 700,
            /// <summary>
            /// No member has 100, so casting 100 yields an unnamed FormNummer value.
            /// </summary>
            FragenNeu = 101,
            Anwendungen = 102,
            StammdatenAendern = 103,
            ExportFilialen = 104,
            progImportFilialenXLS = 105,
            Status = 106,
            StatusAendern = 107,
            Umsetzungsqoute = 108,
            DruckenUmsetzungsqoute = 109,
            E_Mail = 110,
            NachrevisionErfassen = 111,
            PruefungenZusammenfassen = 112,
            Jobsteuerung = 113,
            MenueSteuerung = 114,
            Dateiverwaltung = 115,
            FDplus = 116,
            UPInt = 117,
            ImportFilialen = 118,
            ImportTortenixErgebnisse = 119,
            OptionenZentral = 120,
            RiskManDatenaufbereitung = 121,
            Zusatzfelder = 122,
            Voreinstellung = 123,
            RiskManRisikofaktorStammdaten = 124,
            RiskManPlanungsartenStammdaten = 125,
            RiskManFilialRankingErstellen = 126,
            Mandant = 127,
            Datenrecht = 128,
            Programmrecht = 129,
            BenutzerAendern = 130,
            TortenixNetStartseite = 131,
            TortenixNetAuswertungAssistent = 132,
            TortenixNetAuswertungDetailMaske = 133,
            TortenixNetRisikofaktorImport = 134,
            TortenixNetRisikofaktorPartie = 135,
            TortenixNetRisikofaktorRisikenErfassen = 136,
            ErfassungAendern_Kommentar = 137,
            TortenixNetAuswertungDruckMaske = 138,
            TortenixNetLLForm = 139,
            RisikoPKategorie = 140,
            RisikoPErfassung = 141,
            StatusAendernNachSchreibschutz = 142,
            OLAPRevosdaten = 143,
            OLAPBondaten = 144,
            Geoanalyse = 145,
            LoeschePruefungenEinzel = 146,
            OLAPBondatenErstellen = 147,
            GeodatenErstellen = 148,
            OLAPRevosdatenErstellen = 149,
            PruefberichtAenderungenZulassen = 150,
            TortenixNetRisikenErfassenDruckMaske = 151,
            /// <summary>
            /// These four members use numbers from 2000 to 2003 and sit among members in the 150s;
            /// comparisons on value do not follow their position in the list.
            /// </summary>
            Regionalleiter = 2000,
            Bezirksleiter = 2001,
            Filialleiter = 2002,
            Dienstleister = 2003,
            /// <summary>
            /// Uploadzustandmaske
            /// </summary>
            About = 153,
            Synchronisation = 154,
            DesignBerichte = 155,
            Audittrack = 156,
            AudittrackUnterEvent = 157,
            AudittrackVerlauf = 158,
            AudittrackBearbeiten = 159,
            AudittrackVorlage = 160,
            AudittrackUnterEventAdmin = 161,
            AudittrackVorschau = 162,
            /// <summary>
            /// The same names exist in Datenrecht with other numbers (DatenrechtMandant is 1
            /// there), so converting between the two enum types by number does not keep the name.
            /// </summary>
            DatenrechtMandant = 997,
            Upload = 998,
            /// <summary>
            /// 163 and 164 have no member; numbering resumes at 165.
            /// </summary>
            AdErfassungDetailsAendern = 165,
            AnLoeschePruefungEinzelInNotebookversion = 166,
            PasswortVerwalten = 167,
            ErfassungOptionenAendern = 168,
            Dashboard = 169,
            TortenixNetAuswertungErstelleChecklisten = 170,
            DashboardAendern = 171,
            DashboardIntern = 172,
            ABCFilialen = 173,
            GeoanalyseRiskMan = 174,
            //Left-Menu Custom
            AllgemeineSprachtexte = 250,
            /// <summary>
            /// Home and AllgemeineSprachtexte share 250, with the same single-name result as the
            /// other shared numbers.
            /// </summary>
            Home = 250,
            /// <summary>
            /// 3000 is the largest FormNummer value.
            /// </summary>
            ProgAnGruppierungFilialen = 3000
        }

        public enum LanguageField
        {
            /// <summary>
            /// With no explicit values, Text is 0 and Tooltip is 1; inserting a member before
            /// Tooltip would change its number.
            /// </summary>
            Text,
            Tooltip
        }

        public enum OptionenStatus
        {
            Erfassmaske = 1,
            Berichtseinstellungen = 2,
            Allgemein = 3
        }

        public enum UserReturnType
        {
            /// <summary>
            /// Values are implicit, Audittrack 0 through BCC 3, so reordering members changes them.
            /// </summary>
            Audittrack,
            To,
            CC,
            BCC
        }

        public enum Gruppentyp
        {
            /// <summary>
            /// No member has 0, so an unset Gruppentyp matches neither Filialen nor Fragen.
            /// </summary>
            Filialen = 1,
            Fragen = 2
        }

        public enum Datenrecht
        {
            /// <summary>
            /// Values run 1 to 3; default(Datenrecht) is 0 and has no name.
            /// </summary>
            DatenrechtMandant = 1,
            DatenrechtFragenGruppierung = 2,
            DatenrechtFilialGruppierung = 3
        }

        public enum DruckAusgaben
        {
            /// <summary>
            /// Values start at 1, so 0 is not a named output.
            /// </summary>
            Pruefbericht = 1,
            Test = 2
        }

        public enum DateiArt
        {
            /// <summary>
            /// Values 1 to 4; 0 has no member.
            /// </summary>
            Pruefbericht = 1,
            Deckblatt = 2,
            AuswertungOlap = 3,
            //RevMan-Performance Report-LanguageFile
            Dashboard = 4
        }

        public enum WoErstellt
        {
            /// <summary>
            /// NN is the implicit 0, so default(WoErstellt) is NN, followed by TortenixWeb 1,
            /// TortenixOffline 2 and App 3.
            /// </summary>
            NN,
            TortenixWeb,
            TortenixOffline,
            App
        }

        /// <summary>
        /// The values follow Constants.ChecklistStatus*: Bearbeitet is 10, Unbearbeitet is 0 and
        /// Vergangenheit is -20.
        /// </summary>
        public enum Prueflistenstatus
        {
            /// <summary>
            /// The values mix negative and positive numbers, so sorting by value gives
            /// Vergangenheit (-20) first and Bearbeitet (10) last, not the listed order; default is
            /// Unbearbeitet.
            /// </summary>
            Notebook = -1,
            Unbearbeitet = 0,
            Deaktiviert = -10,
            Bearbeitet = 10,
            Exportiert = 1,
            Palm = -2,
            Pocket = -3,
            Vergangenheit = -20
        };

        public enum ExcelAnhangArt
        {
            /// <summary>
            /// KeinExcel is 0, so an unset value means no Excel attachment.
            /// </summary>
            KeinExcel = 0,
            ExcelAusFrage = 1,
            Bearbeitet = 2
        }

        public enum EnumBerechnungsverfahren
        {
            /// <summary>
            /// QuoteMittelwertOhneRisikofaktor is 0 and therefore the default method.
            /// </summary>
            QuoteMittelwertOhneRisikofaktor = 0,
            QuoteMittelwertMitRisikofaktorAusPruefliste = 1,
            QuoteMittelwertMitRisikofaktorAusFragenstamm = 2
        }

        public enum EnumZaehlfragenbehandlung
        {
            /// <summary>
            /// Each of 3, 4 and 5 names one of 0, 1 and 2 followed by UndUmrechnungstabelle, in the
            /// same order.
            /// </summary>
            Beide = 0,
            Eigenfehler = 1,
            Fremdfehler = 2,
            BeideUndUmrechnungstabelle = 3,
            EigenfehlerUndUmrechnungstabelle = 4,
            FremdfehlerUndUmrechnungstabelle = 5
        }

        public enum Sprache
        {
            /// <summary>
            /// Only 1 and 6 are named; 0 and 2 to 5 have no member, so default(Sprache) is unnamed.
            /// </summary>
            Deutsch = 1,
            Englisch = 6
        }
        
        public enum AuswertungSortierung
        {
            /// <summary>
            /// SortDefault is 0, so an unset sort option reads as SortDefault.
            /// </summary>
            SortDefault = 0,
            SortRisikofaktor = 1,
            SortTerminGroesster = 2,
            SortTerminKleinster = 3,
            SortCheckliste = 4
        }

        public enum AuswertungSortierungGleicheFragen
        {
            /// <summary>
            /// Oldest first is 0 and therefore the default.
            /// </summary>
            SortZuerstAeltestePrueflistennummer = 0,
            SortZuerstNeuestePrueflistennummer = 1
        }

        public enum PasswordComplexity
        {
            /// <summary>
            /// Each level number is one more than its value, for example Stufe3 is 2, and Stufe1 is
            /// the default.
            /// </summary>
            Stufe1 = 0,
            Stufe2 = 1,
            Stufe3 = 2,
            Stufe4 = 3
        }

        /// <summary>
        /// BaseResult starts with the default of this enum, KEIN_FEHLER (0).
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Values run from 0 to 27 without gaps, and only KEIN_FEHLER is 0.
            /// </summary>
            KEIN_FEHLER = 0,
            SYNC_CANCELED = 1,
            SYNC_ERROR = 2,
            INVALID_USER = 3,
            INVALID_SERVER_URL = 4,
            INVALID_SYNC_ART = 5,
            NETWORK_CONNNECTION_FAILED = 6,
            SERVER_ERROR = 7,
            SYNC_ID_NOT_IDENTIFIED = 8,
            UNDEFINED = 9,
            TASK_TIMEOUT = 10,
            EXCEL_NOT_FOUND = 11,
            EXCEL_PARSER = 12,
            SERVER_NOT_REACHABLE = 13,
            SYANM_NOT_FOUND = 14,
            INVALID_EVALUATION = 15,
            SERVER_COMMUNICATION_ERROR = 16,
            BEWERTUNGSYSTEM_NULL = 17,
            METHOD_NOT_FOUND = 18,
            APP_NAME_ERROR = 19,
            OTHER_ERROR = 20,
            UNHANDLED_EXCEPTION = 21,
            FEHLENDERPLTBFOREIGNKEY = 22,
            Alle_PKsLoeschen = 23,
            UpdateFailed = 24,
            ViewSpecificSupport = 25,
            ShareService = 26,
            WebView = 27
        }

        /// <summary>
        /// Determines if the specific checklist is pocket, pokcet readable or readable with filtered attachment synchronization
        /// </summary>
        public enum SyncArtDatenEinschraenkung
        {
            /// <summary>
            /// No member has 0, so an unset value matches none of the four modes; the trailing
            /// comma after the last member is allowed.
            /// </summary>
            NurStammdatenVonServerZuClient = 1,
            NurPrueflistenVonClientZuServer = 2,
            AlleStammdatenUndPrueflisten = 3,
            NurPrueflistenVonServerZuClient = 4,
        }

        /// <summary>
        /// Uploadmaske
        /// </summary>
        // Reports
        public enum UploadType
        {
            /// <summary>
            /// Values 1 to 4; 0 is not an upload type.
            /// </summary>
            Word = 1,
            Excel = 2,
            Picture = 3,
            Rtf = 4
        };

        public enum MandantenNummer
        {
            /// <summary>
            /// MandantAlle is the only member and is 0, so default(MandantenNummer) is MandantAlle
            /// and any other number cast in stays unnamed.
            /// </summary>
            MandantAlle = 0
        }

        public enum FehlerCodeSync
        {
            /// <summary>
            /// Ok is 0, so an unset sync error code reads as Ok.
            /// </summary>
            Ok = 0,
            BenutzerNichtGefunden = 1,
            DatenKoennenAufServerNichtDeserialisiertWerden = 2,
            RueckfrageAnClient = 3,
            FehlerhafteSyncServerDatenErhalten = 4,
            FehlerBeiVerarbeitung = 5,
            FehlerAllgemein = 6
        };

        public enum AuswertungsEigenschaften
        {
            /// <summary>
            /// Alle is 0 and the default filter.
            /// </summary>
            Alle = 0,
            EtwasErfasst = 1,
            NichtsErfasst = 2
        };

        #region Sync
            /// <summary>
            /// These values are sent as the kind of sync operation, so they must match what the
            /// server expects.
            /// </summary>
            public enum SyncArt
            {
                ServerZuClientLoeschDaten = 1,
                ServerZuClientEchtDaten = 2,
                ClientZuServer = 3,
                ServerZuClientPrueflisten = 4,
                ClientZuServerLogs = 5
            };

            public enum SyncGeraet
            {
                /// <summary>
                /// Only 1 and 2 are named; 0 has no device.
                /// </summary>
                TortenixMvc = 1,
                TortenixApp = 2
            };

            /// <summary>
            /// NotSync is 0, so an uninitialised value reads as not synchronised.
            /// </summary>
            public enum AufServerAktuell
            {
                NotSync = 0,
                Current = 1,
                NotCurrent = 2
            };
        #endregion Sync

        public enum ABCvis
        {
            /// <summary>
            /// Values 1 to 3; 0 has no member.
            /// </summary>
            NeueAnalyse = 1,
            AnzeigeVersion = 2,
            AlteAnalyse = 3
        }

        /// <summary>
        /// Pk.Status (Prueflistenstatus Unbearbeitet/Bearbeitet) and Pk.AufServerAktuell (Current/NotCurrent) values.
        /// </summary>
        public enum BasisMerkmal
        {
            ChecklisteErfasst = 0,
            ChecklisteTeilweiseErfasst = 10,
            /// <summary>
            /// 1 and 2 are the same numbers as AufServerAktuell.Current and NotCurrent, so a cast
            /// between these two enum types keeps the number.
            /// </summary>
            OrderChangedLocally = 1,
            OrderChangedLocallyAndOnServer = 2
        }

        /// <summary>
        /// Values of the option TextbausteineNichtAenderbar.
        /// </summary>
        public enum PruefabteilungWebErfTbControl
        {
            /// <summary>
            /// The single member is 1; 0 has no name.
            /// </summary>
            Kommentarfeld = 1
        }
    }
}
