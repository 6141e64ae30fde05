/*
 * Declares read, insert, update and delete access to the database tables, from single-row lookups
 * by id up to XML export of checklists and logs and raw query execution. Reads mostly return table
 * classes or lists of them, but a few members build view models directly. Several results are
 * wrapped in ApplicationObjects.TaskResult instead of being returned bare. The close members
 * report a bool and have matching reopen members, and SwitchDatabase and InitLocalTortenixDatabase
 * point the service at another database file.
 */
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tortenix.Core.Services.Interfaces
{
    /// <summary>
    /// Data access over the shared Tortenix database and the per user local database, which are
    /// opened, closed and switched as a pair or one by one.
    /// </summary>
    public interface IDatabaseService
    {
        List<SK> GetAllSK();
        SK GetSKById(int id);
        Sync GetSyncById(int idSync);
        /// <summary>
        /// All three parameters are optional: both restriction flags default to false and idDic
        /// defaults to null, so a call with no arguments passes none of them.
        /// </summary>
        List<Zusatzfelder> GetZusatzfelder(bool pkeinschraenkungVerwenden = false, bool ckeinschraenkungVerwenden = false, Dictionary<string, int> idDic = null);
        List<AdditionalFieldViewModel> CreateAdditionalFieldViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false);
        List<SignatureViewModel> CreateSignatureListViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false);
        List<object> GetAuditTrackers();
        List<SyAnm> GetAuditTrackersWithEnum(Utils.Enums.UserReturnType userReturnType);
        Artikel GetArtikelByNumber(decimal eanNumber, int idPk);
        Artikel GetArtikelByYean(decimal eanNumber, int idPk);
        Artikel GetArtikelByInterneNummer(decimal eanNumber, int idPk);
        List<Cl> GetClByIdCk(int idCk);
        List<MD> GetAllMD();
        MD GetMDById(int id);
        MD GetMDByNumber(int number);
        List<Bk> GetAllBk();
        BK_Bez getBkBezByID(int idbk);
        int GetNumOfPkAnhang(int idPK);
        List<Vl> GetAllVl();
        VL_Bez getVlBezByID(int idvl);
        List<Fi> GetAllFi();
        Fi GetFiByPK(int idServer);
        Fi GetFiById(int id);
        List<Rv> GetAllRv();
        Rv GetRVbyID(int id);
        /// <summary>
        /// Only vorlagenDateinamen is optional, with a default of null. The two bools are
        /// positional, so sortZuerstNeuestePrueflistennummer must come before
        /// deckblattUndPruefberichtZusammenfassen.
        /// </summary>
        string GetPruefberichtDateiname(List<int> idServerPks, bool sortZuerstNeuestePrueflistennummer, bool deckblattUndPruefberichtZusammenfassen, List<string> vorlagenDateinamen = null);
        List<OptionenWebPos> GetOptionenWebPosByOptionenWebId(int id);
        /// <summary>
        /// optionenWebState defaults to 3 both here and in SetOptionenWebPos, so a get and a set
        /// that both omit it use the same state value.
        /// </summary>
        OptionenWebPos GetOptionenWebPos(string optionenWebPosDescription, int optionenWebState = 3);
        OptionenWebPos GetOptionenWebPosByIdOptionenWebAndBez(int idOptionenWeb, string optionenWebPosBezeichnung);
        void SetOptionenWebPos(string optionenWebPosDescription, object optionenWebPosValue, int optionenWebState = 3);
        List<OptionenWeb> GetProfiles();
        List<OptionenWeb> GetOptionProfiles();
        Ab_Bez GetAbBez(int idAb);
        List<Ab> GetAllAb();
        List<UIElement> GetUIElements(int formNr, Dictionary<string, string> defaultValues);
        UIElement GetUIElementByObjName(string objNamem, int idSK);
        UIElement GetUIElementById(int id);
        List<Pk> GetAllPk();
        /// <summary>
        /// There are two GetPkByIdFi overloads, one taking List&lt;int&gt; and one taking string. A
        /// bare null argument converts to both types, so it is ambiguous and does not compile; a
        /// typed null is needed.
        /// </summary>
        List<Pk> GetPkByIdFi(List<int> idFi);
        List<Pk> GetAllPkForHistory(int idFi);
        Pk GetPkByIdServer(int idServer);
        List<Pk> GetPkByIdFi(string idFi);
        Pk GetPkByIdForDetails(int idPk);
        Pk GetPkById(int idPk);
        List<Ck> GetCks();
        List<CKZusatzfelder> GetCkZusatzfelder();
        List<PKZusatzfelder> GetPkZusatzfelder();
        PKZusatzfelder GetPkZusatzfeld(int idPkZusatzfeld);
        Fr GetFrWithBezById(int id);
        Pl GetSimplePlById(int id);
        Pl GetPlById(int id);
        int GetIdPkByIdPl(int idPl);
        List<Pl> GetPlListByIdPk(int idPk);
        int checkPkKomplettErfasst(int idPK);
        List<Pk> getPKsByFiIdCkBezeichnung(int idFI, string ckBezeichnung);
        List<Pl> GetAllPlForHisotryByIdFr(int idFi, int idFr, int currentPl, List<Pk> checklists);
        List<Pl> GetAllPl();
        PLAnhang GetPlAnhangById(int id);
        SyLiz GetSyLizByID(int id);
        SyLiz GetSyLizByProgramm(string programm);
        SyAnm GetSyAnmById(int id);
        SyAnm GetSyAnmByName(string name);
        List<Tb> GetTbByIdFr(int idFr);
        TB_Bez GetTbBezByIdTbSk(int idTb, int idSk);
        ST_Bez GetStBezByIdST(int idST);
        List<St> GetAllSt();
        List<St> GetAllStNichtAenderbar();
        St GetStByState(int state);
        St getStateKomplettErfasst();
        St getStateErfasst();
        List<APProfilFollowUp> GetAllAPProfilFollowUp();
        List<Log> GetLogsByDate(DateTime date);
        Log GetLogByID(int id);
        Ck getCkbyBezeichnung(string bezeichnung);
        DBProperties getDBPorperties();
        void CreateDBPropertiesTable();
        PT_Bez GetPTBezById(int idPT);
        List<Pt> GetAllPt();
        LocalUser GetLocalUserById(int id);
        LocalUser GetLocalUserByName(string username, string  password);
        List<LocalUser> GetAllLocalUser();
        ProgrammrechtPos GetProgrammrechtPosByRight(int idProgrammRight, int idSyProg);
        List<PL_Prioritaet> GetListPrioByIdMD(int idMD);
        PL_Prioritaet_Bez GetPrioBezByID(int idpl_prioritaet);
        Dateien getPrivacyNotice();
        List<Pl> getQuestionIdsWithMissingFeststellung(int idPk);
        Pk GetIsHtmlKommentarKlartext(int idpk);

        bool DeletePk(int idPk);
        bool DeletePkWithHistory(int idPk);
        /// <summary>
        /// DeleteEntry, UpdateEntry and UpdateEntryLocalDB take object, so the compiler does not
        /// check that the argument is a table class.
        /// </summary>
        void DeleteEntry(object entry);
        void DeletePlAnhnagById(int id);
        void UpdatePkIdEvent(int idEvent, int idServer);
        void UpdatePlIdEvent(int idEvent, int idServer);
        void UpdatePkExportDateTime(DateTime exportDate, int idPk);
        void UpdateEntry(object entry);
        void UpdateEntryLocalDB(object entry);
        int UpdateLocalUser(LocalUser user);
        void UpdatePkState(Pk pk);
        void UpdatePkStateAndAe(Pk pk);
        void UpdatePkAufServerAktuell(Pk pk);
        void UpdatePkPruefuhrzeit(Pk pk);
        void UpdatePkQuestions(Pk pk);
        void UpdateLog(Log log);
        void InsertPlTB(PL_TB textModule);
        bool IsLocalUserDB();
        int InsertLog(Log log);
        /// <summary>
        /// Unlike UpdateEntry and DeleteEntry, this member takes the Type explicitly alongside the
        /// data, and it returns an int.
        /// </summary>
        int InsertEntry(object data, Type dataType);
        void InsertUIElemets(List<UIElement> uiElements);
        int InsertPk(Pk checklist);
        int InsertPl(Pl checklistQuestion);
        int InsertLocalUserIfNotExist(LocalUser user);
        /// <summary>
        /// infoCallback is optional and null by default. When supplied, it is an
        /// Action&lt;string&gt;, so it can only be invoked with a string.
        /// </summary>
        void InsertOrUpdateEntries(Table table, Action<string> infoCallback = null);

        bool HasTextModules(int idFr);

        bool HasHistory(int idFi, int idFr, int idPl);

        /// <summary>
        /// The new() constraint means T must have a public parameterless constructor. The result
        /// comes wrapped in TaskResult rather than as a bare list.
        /// </summary>
        ApplicationObjects.TaskResult<List<T>> ExecuteTortenixDbQuery<T>(string tableName, string query) where T : new();
        ApplicationObjects.TaskResult<bool> ExecuteTortenixDBQueryByMapping(string tableName, string query);
        ApplicationObjects.TaskResult<Dictionary<string, string>> WriteTablesToXml(List<int> idPks);
        /// <summary>
        /// The async variant adds sendVariant and a CancellationToken that the synchronous
        /// WriteTablesToXml lacks, so only this path can be cancelled through a token.
        /// </summary>
        Task<ApplicationObjects.TaskResult<Dictionary<string, string>>> WriteTablesToXmlAsync(List<int> idPks, bool sendVariant, System.Threading.CancellationToken cancelToken);
        ApplicationObjects.TaskResult<Dictionary<string, string>> WriteLogsToXml(List<int> idLogs);
        Task<ApplicationObjects.TaskResult<Dictionary<string, string>>> WriteLogsToXmlAsync(List<int> idLogs, System.Threading.CancellationToken cancelToken);
        void DeleteObsoleteData(TableIDs tableIDs);

        string GetCurrentUserTortenixDbPath();
        /// <summary>
        /// Returns Task&lt;bool&gt; and takes both the numeric user id and the LocalUser record.
        /// </summary>
        Task<bool> InitLocalTortenixDatabase(int currentUserID, LocalUser user);
        void SwitchDatabase(string path);
        int ExecuteNonQuery(string cmd);
        /// <summary>
        /// Each close member returns bool. The reopen members below take no arguments, so reopening
        /// must rely on whatever database path the implementation kept.
        /// </summary>
        bool CloseLocalUserDatabase();
        bool CloseTortenixDatabase();
        bool CloseDatabases();
        void ReopenTortenixDatabase();
        void ReopenLocalUserDatabase();
        /// <summary>
        /// Takes a TimeSpan rather than a raw count, for example TimeSpan.FromMilliseconds(500).
        /// </summary>
        void Sleep(TimeSpan time);
    }
}
