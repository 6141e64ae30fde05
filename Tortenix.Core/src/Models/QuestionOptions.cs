/*
 * A flat set of switches that control which question and checklist features are shown or allowed.
 * The names cover fields, risk handling, text modules, Word, Excel and picture output, audit
 * tracking, and several locking flags. Almost every member is a bool. TextbausteineNichtAenderbar
 * and TextbausteineSprache2IdSk are ints.
 */
namespace Tortenix.Core.Models
{
    public class QuestionOptions
    {
        /// <summary>
        /// MemberwiseClone copies each backing field. Every property here is a bool or an int, so
        /// changing the copy never affects the source object.
        /// </summary>
        public QuestionOptions ShallowCopy()
        {
            return (QuestionOptions)this.MemberwiseClone();
        }
        public bool PlBeanstandungen { get; set; }
        public bool PlBeanstandungen2 { get; set; }
        public bool PlMassnahme { get; set; }
        public bool PlMassnahme2 { get; set; }
        public bool PlRisikobetrachtung { get; set; }
        public bool PlVerantwortlich { get; set; }
        public bool PlTermin { get; set; }
        public bool PlTerminNachOutlook { get; set; }
        public bool PlErinnerungstermin { get; set; }
        public bool PlMassnahmeVereinbart { get; set; }
        public bool PlLetzteMassnahmeUmgesetzt { get; set; }
        public bool PlPruefdauer { get; set; }
        public bool FrPruefungshinweis { get; set; }
        public bool FrVorschrift { get; set; }
        public bool FrPosition { get; set; }
        public bool FrArgumentation { get; set; }
        public bool FragenGruppe { get; set; }
        public bool FrVorschriftstext { get; set; }
        public bool Risikofaktor { get; set; }
        public bool Textbausteine { get; set; }
        public bool Word { get; set; }
        public bool Excel { get; set; }
        public bool ExcelBenutzerdefiniertDrucken { get; set; }
        public bool Bild { get; set; }
        public bool BildBenutzerdefiniertDrucken { get; set; }
        public bool FrLangtext { get; set; }
        public bool PlWichtig { get; set; }
        public bool PlKz1 { get; set; }
        public bool PlKz2 { get; set; }
        public bool PlSendPruefMail { get; set; }
        public bool PruefuhrzeitAutomatisch { get; set; }
        public bool RisikofaktorAenderbar { get; set; }
        public bool TextbausteineSofortVorschlagen { get; set; }
        public int TextbausteineNichtAenderbar { get; set; }
        public bool TextbausteineNachAuswahlSchliessen { get; set; }
        public bool TextbausteineInFeststellung2Speichern { get; set; }
        public bool TextbausteineSprache2Fuellen { get; set; }
        public int TextbausteineSprache2IdSk { get; set; }
        public bool FremdfehlerMit0Vorbelegen { get; set; }
        public bool HtmlEditor { get; set; }
        public bool AuditTrack { get; set; }
        public bool AuditTrackBearbeiter { get; set; }
        public bool FragenAutoClose { get; set; }
        public bool EntscheidungsFragenAutoShow { get; set; }
        public bool FragenHinzuFuegen { get; set; }
        public bool Fragenstamm { get; set; }
        public bool ChkNichtPruefbar { get; set; }
        public bool ChkFremdFehler { get; set; }
        public bool RisikoKo { get; set; }
        public bool PlPrioritaet { get; set; }
        public bool FeststellungAlsPflichtfeldWennNichtOk { get; set; }
        public bool AnzahlPruefungenNichtAenderbar { get; set; }
        public bool PruefdatumNichtAenderbar { get; set; }
        public bool ATStandardwerteVerwenden { get; set; }
    }
}
