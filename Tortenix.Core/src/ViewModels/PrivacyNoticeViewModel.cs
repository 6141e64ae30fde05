/*
 * Supplies a privacy-notice screen with its title and notice text, choosing between a German text
 * built into the class and a notice file read from the database service. Prepare starts model
 * creation through the data service and resolves the database service. PNText then checks the
 * current user ID from the app settings and either returns the built-in text or decodes the stored
 * file bytes as UTF-8. Pressing back closes the screen through the injected navigation service.
 * For any user ID other than -1, Prepare must run before the text is read, because the database
 * service is only set there.
 */
using System;
using Tortenix.Core;
using Tortenix.Core.Models;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils.Settings;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using Tortenix.Core.Utils;
using System.Text;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Ties the view model to PrivacyNoticeModel through the base class, which also supplies
    /// GetText, DataService and SetCreateModelTask.
    /// </summary>
    public class PrivacyNoticeViewModel : BaseTortenixViewModel<PrivacyNoticeModel, object>
    {

        /// <summary>
        /// Stays null until Prepare resolves it from the IoC container, so PNText can only query it
        /// after Prepare.
        /// </summary>
        IDatabaseService dbManager;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Looked up by key on every read, so it follows whatever text GetText returns at that
        /// moment.
        /// </summary>
        public String NavigationBarTitle => GetText("PrivacyNoticeView_NavigationBarTitle");

        /// <summary>
        /// Not cached: each read calls PNText again, which may query the database each time.
        /// </summary>
        public String PrivacyNoticeText => PNText();

        /// <summary>
        /// Returned when the user ID is -1 or the database has no stored notice. Lines are
        /// separated by \r\n and columns by tabs, so a view that ignores these shows the text run
        /// together.
        /// </summary>
        private String PrivacyNoticeTextHardCodiert = "DATENSCHUTZHINWEISE AUDIT MOBILE & AUDIT SYSTEM APP\r\nEine Nutzung unserer App ist grundsätzlich ohne Angabe personenbezogener Daten möglich. Ist die Verarbeitung personenbezogener Daten erforderlich und besteht für eine solche Verarbeitung keine gesetzliche Grundlage (z.B. die Durchführung einer vertraglichen Vereinbarung), bitten wir Sie um Ihre Einwilligung. Erst nach der persönlichen Anmeldung an dem Server eines Betreibers der App AuditMobile werden in dessen Verantwortung Daten erhoben. In dieser Situation können Sie die Datenschutzhinweise des entsprechenden Betreibers einsehen.\r\nMit diesem Hinweis informieren wir Sie darüber, welche Daten wir von Ihnen erheben, wie wir sie nutzen und wie Sie der Datennutzung widersprechen können.\r\nIm Folgenden wird auf die Situation bei der Anmeldung bei Musterfirma AG als Betreiber der App eingegangen.\r\n\r\n\r\nWER IST VERANTWORTLICH FÜR DIE DATENERHEBUNG UND -VERARBEITUNG?\r\nVerantwortlicher gem. Art. 4 Abs. 7 EU-Datenschutz-Grundverordnung (DS-GVO) ist\r\nMusterfirma AG\r\nMusterstraße 1\r\n12345 Musterstadt\r\nTelefon: +49 (0) 000 / 00 00 00 – 0\r\nTelefax: +49 (0) 000 / 00 00 00 – 99\r\nE-Mail: info@musterfirma.example\r\nDatenschutzbeauftragte\r\nBei Fragen zum Datenschutz können Sie sich gerne an unsere externe Datenschutzbeauftragte wenden:\r\nErika Mustermann\r\ndatenschutz@musterfirma.example\r\nDatenschutzberatung Beispiel\r\nBeispielweg 2\r\n54321 Beispielstadt\r\n\r\n\r\nWELCHE DATEN ERHEBEN WIR UND WIE UND WARUM VERARBEITEN WIR IHRE DATEN?\r\nWir erheben und verarbeiten Ihre Daten ausschließlich zu bestimmten Zwecken. Diese können sich aus technischen Notwendigkeiten ergeben. Wir erheben Ihren Benutzernamen, Passwort und Ihre E-Mail- Adresse um eine qualifizierte Anmeldung an der App durchführen zu können.\r\nAnsonsten werden keine personenbezogenen Daten von Ihnen erhoben.\r\n\r\n\r\nZUGRIFFSBERECHTIGUNGEN\r\nDamit die App funktionieren kann, sind bestimmte Zugriffsberechtigungen technisch notwendig.\r\nTechnisch bedingte Zugriffsberechtigungen bei Android:\r\nKamera: \tBilder und Videos aufnehmen\r\nTelefon: \tTelefonstatus und Identität abrufen\r\nSpeicher: \tSD- Karteninhalte lesen, bearbeiten oder löschen \r\nSonstiges: \tAuf alle Netzwerke zugreifen\r\n\t\tNetzwerkverbindungen abrufen\r\nRuhezustand deaktivieren\r\nWLAN- Verbindungen abrufen\r\nTechnisch bedingte Zugriffsberechtigungen bei IOS:\r\nKamera: \tBilder und Videos aufnehmen\r\nMedien Bibliothek:\tZugriff auf gespeicherte Bilder\r\n\r\n\r\nWERDEN DATEN WEITERGEGEBEN?\r\nBei einem Absturz der App werden Informationen über diesen Absturz an den Betreiber der App gesendet. Ansonsten werden keinerlei Daten weitergegeben.\r\n\r\n\r\nWIE LANGE WERDEN IHRE DATEN GESPEICHERT?\r\nWir speichern Ihre Daten nur so lange, wie sie für die Erfüllung des Zwecks, zu dem sie erhoben wurden (bspw. für die Anmeldung bei der App), erforderlich sind oder sofern dies gesetzlich vorgesehen ist. Sie sind als angemeldeter Anwender jederzeit in der Lage, Ihre Anmeldedaten selber zu löschen.\r\n\r\n\r\nWERDEN COOKIES EINGESETZT?\r\nWir setzen keine Cookies ein.\r\n\r\n\r\nVERBESSERUNG DES NUTZUNGSERLEBNISSES\r\nWir setzen keinerlei Tools oder Hilfsprogramme zum Tracken, Optimieren oder für Statistiken ein.\r\n\r\n\r\nINTERESSENBEZOGENE ONLINEWERBUNG\r\nWir verwenden Ihre Daten nicht für Werbezwecke (weder online noch offline).\r\n\r\n\r\nWELCHE RECHTE HABEN NUTZERINNEN UND NUTZER DER APP\r\n•\tSie können Auskunft darüber verlangen, welche Daten über Sie gespeichert sind.\r\n•\tSie können Berichtigung, Löschung und Einschränkung der Bearbeitung (Sperrung) ihrer personenbezogenen Daten verlangen, solange dies gesetzlich zulässig und im Rahmen eines bestehenden Vertragsverhältnisses möglich ist.\r\n•\tSie haben das Recht auf Übertragbarkeit derjenigen Daten, die Sie uns auf der Basis einer Einwilligung oder eines Vertrages bereitgestellt haben (Datenübertragbarkeit).\r\n•\tWenn Sie uns eine Einwilligung zur Datenverarbeitung erteilt haben, können Sie diese jederzeit auf demselben Wege widerrufen, auf dem Sie sie erteilt haben. Durch den Widerruf der Einwilligung wird die Rechtmäßigkeit der aufgrund der Einwilligung bis zum Widerruf erfolgten Verarbeitung nicht berührt.\r\n•\tSie können der Datenverarbeitung aus Gründen, die sich aus Ihrer besonderen Situation ergeben, widersprechen, wenn die Datenverarbeitung aufgrund unserer berechtigten Interessen erfolgt.\r\n•\tSie können der werblichen Ansprache jederzeit mit Wirkung für die Zukunft widersprechen (Werbewiderspruch).\r\nFür die Ausübung Ihrer Rechte reicht ein Schreiben auf dem Postweg an:\r\nMusterfirma AG\r\nMusterstraße 1\r\n12345 Musterstadt\r\noder per E-Mail an: datenschutz@musterfirma.example.\r\n\r\n\r\nWIE AKTUELL IST DIESER DATENSCHUTZHINWEIS?\r\nWir passen den Datenschutzhinweis an veränderte Funktionalitäten oder geänderte Rechtslagen an. Daher empfehlen wir, den Datenschutzhinweis in regelmäßigen Abständen zur Kenntnis zu nehmen. Sofern Ihre Einwilligung erforderlich ist oder Bestandteile des Datenschutzhinweises Regelungen des Vertragsverhältnisses mit Ihnen enthalten, erfolgen die Änderungen nur mit Ihrer Zustimmung.\r\nStand: Oktober 2021";

        public PrivacyNoticeViewModel(
            IMvxNavigationService navigationService
            )
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Unlike the navigation service, the database service is resolved here rather than
        /// injected, so any use of it before Prepare finds the field null.
        /// </summary>
        public override void Prepare()
        {
            // Create the Model
            SetCreateModelTask(DataService.CreatePrivacyNoticeModelAsync(), true);

            dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
        }

        /// <summary>
        /// Declared async void, so a failure in Close is not reported back to the caller. The base
        /// handler runs first, and then this view model is closed.
        /// </summary>
        protected override async void OnBackPressed()
        {
            base.OnBackPressed();

            await _navigationService.Close(this);
        }

        /// <summary>
        /// Picks the text in three cases. User ID -1 returns the built-in text with no database
        /// call. Any other ID with no stored notice also returns the built-in text. Any other ID
        /// with a stored notice returns its decoded bytes. For example, with a user ID of 7 and a
        /// stored notice, the result is the decoded file.
        /// </summary>
        public String PNText()
        {
            String retVal = string.Empty;

            // Only the exact value -1 skips the database. Every other ID, including 0, goes to the
            // query.
            if (AppSettings.CurrentUserID == -1)
            {
                retVal = PrivacyNoticeTextHardCodiert;              
            }
            else {
                // Relies on Prepare having set dbManager; otherwise this line throws a
                // NullReferenceException.
                var pn = dbManager.getPrivacyNotice();

                if (pn == null)
                {
                    // Returns early, bypassing retVal, so a missing notice falls back to the
                    // built-in text.
                    return PrivacyNoticeTextHardCodiert;
                }

                // Requires Datei to be non-null, because its Length is read. Encoding.UTF8
                // replaces invalid byte sequences with U+FFFD instead of throwing, and an empty
                // array yields an empty string.
                retVal = Encoding.UTF8.GetString(pn.Datei, 0, pn.Datei.Length);
            }

            return retVal;
        }
    }
}
