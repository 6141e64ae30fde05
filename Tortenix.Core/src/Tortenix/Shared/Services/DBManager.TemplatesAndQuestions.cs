/*
 * Reads checklist templates, questions, answers and related lookup rows from the local SQLite
 * connection for the database service. Each method locks the shared locker object, reopens the
 * connection if the field is null, runs one or more queries through tortenixDB, and for some
 * results fills child lists with one follow-up query per parent row. No method throws to its
 * caller: any exception is recorded on the shared taskResult as OTHER_ERROR, TaskResultHandling is
 * called, and the method returns null, or 0 or 1 for the two int-returning checks. Text rows such
 * as Fr_Bez, TB_Bez, ST_Bez and PL_Prioritaet_Bez are mostly filtered by the session's content
 * language.
 */
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using SqliteNetEx = SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity.Abstractions;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        #region IDatabaseService

        /// <summary>
        /// Builds a Pk with its Pl rows and its PKZusatzfelder, and gives each Pl its PL_TB and
        /// PLAnhang rows; Fr rows are not loaded here. Returns null when no Pk has the ID, and also
        /// when any of the queries throws, so a caller gets either the filled object or null.
        /// </summary>
        public Pk GetPkByIdForXml(int idPk)
        {
            // Holding locker for the whole method serializes it with the other methods that lock
            // the same object, so the null check and reopen below cannot run twice at once and the
            // connection is not queried from two threads at the same time.
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    // If the field is still null after this, the null-conditional calls below
                    // yield null instead of throwing.
                    ReopenTortenixDatabase();
                }

                Pk pk = null;

                try
                {
                    // The SQL already limits the result to one row; the class's FirstOrDefault
                    // helper reduces the list to that Pk, and the null check below handles the
                    // no-match case.
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {
                        pk.Pl = tortenixDB?.Query<Pl>("SELECT * FROM PL WHERE IDPk=?", idPk);
                        pk.PKZusatzfelder = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE IDPK=?", idPk);

                        // Two child queries run per Pl, so a Pk with 40 Pl rows costs 3 + 2 × 40 =
                        // 83 queries in all.
                        foreach (Pl pl in pk.Pl)
                        {
                            pl.PL_TB = tortenixDB?.Query<PL_TB>("SELECT * FROM Pl_Tb WHERE IDPL=?", pl.ID);

                            pl.PLAnhang = tortenixDB?.Query<PLAnhang>("SELECT * FROM PlAnhang WHERE IDPL=?", pl.ID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported through the shared taskResult instead of being thrown;
                    // the same SetError and TaskResultHandling pair follows every catch in this
                    // part.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Returns the Ck rows whose Status is 0: an empty list when none match, null on error or
        /// when no connection could be opened.
        /// </summary>
        public List<Ck> GetCks()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Ck> CKs = null;

                // An empty argument array is passed because the statement has no ? placeholders.
                object[] parameters = new object[0];

                try
                {
                    CKs = tortenixDB?.Query<Ck>("SELECT * FROM Ck WHERE Status = 0", parameters);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return CKs;
            }
        }

        /// <summary>
        /// Loads every CKZusatzfelder row with no filter and no ORDER BY, so the order is whatever
        /// SQLite returns.
        /// </summary>
        public List<CKZusatzfelder> GetCkZusatzfelder()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<CKZusatzfelder> CKZusatzfelderList = null;
                object[] parameters = new object[0];

                try
                {
                    CKZusatzfelderList = tortenixDB?.Query<CKZusatzfelder>("SELECT * FROM CKZusatzfelder", parameters);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return CKZusatzfelderList;
            }
        }

        /// <summary>
        /// Loads the PKZusatzfelder rows of all Pk together, unfiltered and unsorted.
        /// </summary>
        public List<PKZusatzfelder> GetPkZusatzfelder()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<PKZusatzfelder> PKZusatzfelderList = null;
                object[] parameters = new object[0];

                try
                {
                    PKZusatzfelderList = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder", parameters);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return PKZusatzfelderList;
            }
        }

        /// <summary>
        /// Looks up a single PKZusatzfelder row by its Id.
        /// </summary>
        public PKZusatzfelder GetPkZusatzfeld(int idPkZusatzfeld)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                PKZusatzfelder pkzf = null;

                try
                {
                    // Here the LINQ FirstOrDefault is chained after ?., so a null connection
                    // short-circuits the whole expression to null; with no LIMIT, only the first
                    // of several matching rows is returned.
                    pkzf = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE Id = ?", idPkZusatzfeld).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return pkzf;
            }
        }

        /// <summary>
        /// Looks up a Ck by Bezeichnung and, unlike GetCks, does not filter on Status.
        /// </summary>
        public Ck getCkbyBezeichnung(string bezeichnung)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Ck ck;

                try
                {
                    // The = comparison is exact and, under SQLite's default collation,
                    // case-sensitive; if two Ck share a Bezeichnung, only the first row returned
                    // is kept.
                    ck = tortenixDB?.Query<Ck>("SELECT * FROM CK WHERE Bezeichnung = ?", bezeichnung).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return ck;
            }
        }

        /// <summary>
        /// Loads one Fr plus its Fr_Bez rows for sessionService.IDContentLanguage.
        /// </summary>
        public Fr GetFrWithBezById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Fr fr = null;

                try
                {
                    fr = FirstOrDefault(tortenixDB?.Query<Fr>("SELECT * FROM Fr WHERE ID=? LIMIT 1", id));

                    if (fr != null)
                    {
                        // Only the listed text columns are selected, so IDFr and IDSk, which
                        // appear only in the filter, and any other Fr_Bez column not named here
                        // stay at their defaults on the returned objects.
                        fr.Fr_Bez = tortenixDB?.Query<Fr_Bez>("SELECT Langtext, Hinweis, Vorschrifttext, Argumentation, Kommentar, Kurztext, Vorschrift, PositionFR  FROM Fr_Bez WHERE IDFr=? AND IDSk=?", fr.ID, sessionService.IDContentLanguage);
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }
                return fr;
            }
        }

        /// <summary>
        /// Returns the bare Fr row with Fr_Bez left unset; GetFrWithBezById adds the texts.
        /// </summary>
        public Fr GetFrByID(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Fr fr = null;

                try
                {
                    fr = FirstOrDefault(tortenixDB?.Query<Fr>("SELECT * FROM Fr WHERE ID=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }
                return fr;
            }
        }


        /// <summary>
        /// Loads the Tb rows of one question, then attaches each Tb's TB_Bez rows in the session's
        /// content language with one query per Tb.
        /// </summary>
        public List<Tb> GetTbByIdFr(int idFr)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Tb> tbList = null;
                try
                {
                    // Only ID, Bewertung and PositionTB are read; there is no ORDER BY, so the
                    // list comes back in SQLite's order even though PositionTB is loaded.
                    tbList = tortenixDB?.Query<Tb>("SELECT ID,Bewertung, PositionTB FROM Tb WHERE IDFr=?", idFr);

                    if (tbList != null)
                    {
                        foreach (Tb tb in tbList)
                        {
                            tb.TB_Bez = tortenixDB?.Query<TB_Bez>("SELECT id, StFeststellung, StMassnahme FROM TB_Bez WHERE IDTB=? AND IDSk=?", tb.ID, sessionService.IDContentLanguage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return tbList;
            }
        }

        /// <summary>
        /// Unlike GetTbByIdFr, the language comes from the idSk argument rather than from the
        /// session, so text in a language other than the current one can be fetched. Only id,
        /// StFeststellung and StMassnahme are filled.
        /// </summary>
        public TB_Bez GetTbBezByIdTbSk(int idTb, int idSk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                TB_Bez tbBez = null;

                try
                {
                    tbBez = FirstOrDefault(tortenixDB?.Query<TB_Bez>("SELECT id, StFeststellung, StMassnahme FROM TB_Bez WHERE IDTB=? AND IDSk=?", idTb, idSk));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return tbBez;
            }
        }

        /// <summary>
        /// Collects other Pl rows of the same question (IDFr) that hold recorded input, attaches a
        /// partial Pk and its Rv to each, and then keeps only rows whose Pk belongs to idFi and has
        /// a history status or a status at or above edited.
        /// </summary>
        public List<Pl> GetAllPlForHisotryByIdFr(int idFi, int idFr, int currentPl, List<Pk> checklists)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pl> plList = new List<Pl>();

                try
                {
                    // ID!=? drops the current Pl. The second group keeps rows with any of:
                    // Durchgefuehrt set, Art 'K', non-empty Beanstandungen, Massnahme or
                    // Verantwortlich, or a Termin later than Constants.DefaultDate. NULL NOT LIKE
                    // '' yields NULL, so NULL text counts as empty. Example: Durchgefuehrt 0, Art
                    // 'B', empty texts and Termin equal to DefaultDate is excluded.
                    plList = tortenixDB?.Query<Pl>("SELECT * FROM Pl WHERE(IDFr=? AND ID!=?) AND (Durchgefuehrt!=0 OR Art ='K' OR Beanstandungen NOT LIKE '' OR Massnahme NOT LIKE '' OR Termin>? OR Verantwortlich not LIKE '')", idFr, currentPl, Constants.DefaultDate);

                    if (plList != null)
                    {
                        foreach (Pl pl in plList)
                        {
                            // Only ID, IdServer, Status, IDFi, Pruefdatum and IDRv of the Pk are
                            // read; the Rv then gets just ID and Bezeichnung.
                            pl.Pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID,IdServer,Status,IDFi, Pruefdatum,IDRv FROM Pk WHERE Pk.ID=? LIMIT 1", pl.IDPk));
                            if (pl.Pk != null)
                            {
                                pl.Pk.Rv = FirstOrDefault(tortenixDB?.Query<Rv>("SELECT ID, Bezeichnung FROM Rv WHERE ID=? LIMIT 1", pl.Pk.IDRv));
                            }

                            // Writes one trace line per Pl found.
                            Trace.Info("Pls History " + pl.ID, "GetAllPlForHisotryByIdFr", 2559);
                        }
                    }
                    // The Pk status and IDFi filters run in memory after the loads, not in SQL.
                    // Example: a Pk with status ChecklistStatusHistory and IDFi equal to idFi
                    // keeps its Pl, while the same Pk under another IDFi drops it.
                    plList = plList.Where(v => (v.Pk.Status == Constants.ChecklistStatusHistory || v.Pk.Status >= Constants.ChecklistStatusEdited)).Where(v => v.Pk.IDFi == idFi).ToList();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }
                return plList;
            }
        }


        /// <summary>
        /// Returns every Pl row of all checklists with all columns and no child lists filled.
        /// </summary>
        public List<Pl> GetAllPl()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pl> pls = new List<Pl>();

                try
                {
                    // The list created above is replaced by the query result, so without a
                    // connection the method returns null rather than an empty list.
                    pls = tortenixDB?.Query<Pl>("Select * from Pl");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;

                }
                return pls;
            }
        }


        /// <summary>
        /// Same as GetAllPl but restricted to rows whose Art is 'K'.
        /// </summary>
        public List<Pl> GetAllCommentPl()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pl> pls = new List<Pl>();

                try
                {
                    // SQLite column names are case-insensitive, so art here matches the Art
                    // column; the value comparison itself is exact.
                    pls = tortenixDB?.Query<Pl>("Select * from Pl where art = 'K'");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;

                }
                return pls;
            }
        }


        /// <summary>
        /// Loads one Pl through an explicit column list and leaves Fr, PL_TB and PLAnhang unset,
        /// which costs one query instead of up to five in GetPlById.
        /// </summary>
        public Pl GetSimplePlById(int id)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pl pl = null;

                try
                {
                    // A column added to the Pl table is not read here until it is appended to this
                    // list; any property without a selected column keeps its default.
                    pl = FirstOrDefault(tortenixDB?.Query<Pl>("SELECT ID, IDPk, IDFr, Risikofaktor,Sollkontrollen,Beanstandungen,Massnahme,Termin,Erledigt,InOrdnung,Beanstandet,Bewertung,Istkontrolle,Art,Pruefdauer,Durchgefuehrt,Verantwortlich,Entfaellt,AnhangName,Anhang,NichtPruefen,Argumentation,BildName,AnhangFeld,TerminExportKalender,ExcelBenDefDrucken,IDTermin,BildBenDefDrucken,MassnahmeVereinbart,LetzteMassnahmeUmgesetzt,TmpSpalte,TmpSpalteFrage,BeanstandungenSprache2,MassnahmeSprache2,Sollvorgabe,IDPLTemp,Erinnerungstermin,FragenGruppe,SchwellwertBereich,SchwellwertGewicht,IDRisikoErgebnis,SchwellwertRang,SchwellwertWert,Erledigungskommentar,AnhangWord,AnhangWordName,Pruefungen,Marktfehler,Sonstige,RisikofaktorTemp,KoKriterium,IDEvent,Wichtig,KZ1,KZ2,BildVorhanden,HtmlKommentar,IdServer,IDAuditTrackBearbeiter,FremdFehler,Prioritaet FROM Pl WHERE ID=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return pl;
            }
        }


        /// <summary>
        /// Loads one Pl with its Fr, that Fr's Fr_Bez rows in the session language (all columns,
        /// unlike GetFrWithBezById), and its PL_TB and PLAnhang rows.
        /// </summary>
        public Pl GetPlById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pl pl = null;

                try
                {
                    pl = FirstOrDefault(tortenixDB?.Query<Pl>("SELECT * FROM Pl WHERE ID=? LIMIT 1", id));

                    if (pl != null)
                    {
                        pl.Fr = FirstOrDefault(tortenixDB?.Query<Fr>("SELECT * FROM Fr WHERE ID=? LIMIT 1", pl.IDFr));
                        if (pl.Fr != null)
                        {
                            pl.Fr.Fr_Bez = tortenixDB?.Query<Fr_Bez>("SELECT * FROM Fr_Bez WHERE IDFr=? AND IDSk=?", pl.Fr.ID, sessionService.IDContentLanguage);
                        }

                        // PL_TB and PLAnhang are keyed by the Pl, so they are queried even when no
                        // Fr was found.
                        pl.PL_TB = tortenixDB?.Query<PL_TB>("SELECT * FROM PL_TB WHERE IDPL=?", pl.ID);

                        pl.PLAnhang = tortenixDB?.Query<PLAnhang>("SELECT * FROM PLAnhang WHERE IDPL=?", pl.ID);
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return pl;
            }
        }

        /// <summary>
        /// Returns the IDPK column of one Pl.
        /// </summary>
        public int GetIdPkByIdPl(int idPl)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                int idPk = 0;

                try
                {
                    // ExecuteScalar gives default(int) when no row matches, so 0 stands for a
                    // missing row, a missing connection and a failure alike. The explicit null
                    // test replaces ?., which could not produce a non-nullable int.
                    idPk = tortenixDB == null ? 0 : tortenixDB.ExecuteScalar<int>("SELECT IDPK FROM Pl WHERE ID=? LIMIT 1", idPl);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return 0;
                }

                return idPk;
            }
        }

        /// <summary>
        /// Loads all Pl of a checklist in the same shape as GetPlById, up to four queries per row,
        /// then sorts them by their question's Nummer.
        /// </summary>
        public List<Pl> GetPlListByIdPk(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pl> plList = null;

                try
                {
                    plList = tortenixDB?.Query<Pl>("SELECT * FROM Pl WHERE IDPk=?", idPk);
                    if (plList != null)
                    {
                        foreach (Pl pl in plList)
                        {
                            pl.Fr = FirstOrDefault(tortenixDB?.Query<Fr>("SELECT * FROM Fr WHERE ID=? LIMIT 1", pl.IDFr));
                            if (pl.Fr != null)
                            {
                                pl.Fr.Fr_Bez = tortenixDB?.Query<Fr_Bez>("SELECT * FROM Fr_Bez WHERE IDFr=? AND IDSk=?", pl.Fr.ID, sessionService.IDContentLanguage);
                            }

                            pl.PL_TB = tortenixDB?.Query<PL_TB>("SELECT * FROM PL_TB WHERE IDPL=?", pl.ID);

                            pl.PLAnhang = tortenixDB?.Query<PLAnhang>("SELECT * FROM PLAnhang WHERE IDPL=?", pl.ID);
                        }

                        // Rows whose Fr was not found get a null key, which the default comparer
                        // sorts ahead of all other keys; OrderBy is stable, so ties keep the query
                        // order.
                        plList = plList.OrderBy(entry => entry.Fr?.Nummer).ToList();
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return plList;
            }
        }

        /// <summary>
        /// Counts the Pl of a checklist whose Durchgefuehrt and Entfaellt are both 0; 0 means no
        /// such row remains. Example: 10 rows, 7 with Durchgefuehrt 1 and 1 with Entfaellt 1, give
        /// 2.
        /// </summary>
        public int checkPkKomplettErfasst(int idPK)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                int list = 0;

                try
                {
                    // The rows are read in full only to be counted. tortenixDB is used without ?.,
                    // so a still-null connection throws here and ends in the catch.
                    list = tortenixDB.Query<Pl>("select * from pl where idpk = ? and Durchgefuehrt = 0 and Entfaellt = 0", idPK).Count();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    // Failure returns 1 rather than 0, so an error reads as rows still outstanding
                    // instead of as complete.
                    return 1;
                }
                return list;

            }
        }




        /// <summary>
        /// Lists the Pk rows of one Fi whose CKBezeichnung equals ckBezeichnung, filling only ID,
        /// IDFi, CKBezeichnung and Status.
        /// </summary>
        public List<Pk> getPKsByFiIdCkBezeichnung(int idFI, string ckBezeichnung)

        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pk> list = new List<Pk>();
                try
                {
                    // Query already returns a list, so ToList only makes a copy; a null connection
                    // throws here and the catch turns it into a null return.
                    list = tortenixDB.Query<Pk>("SELECT ID,IDFi, CKBezeichnung, Status FROM Pk WHERE IDFi = ? and ckbezeichnung = ?", idFI, ckBezeichnung).ToList();
                }

                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;

                }

                return list;

            }
        }


        /// <summary>
        /// Finds the Pl rows of a checklist with Durchgefuehrt 1 and Art 'B' or 'E' whose Bewertung
        /// is not 100 but whose Beanstandungen is empty. Only id, idfr and art are filled on the
        /// returned objects.
        /// </summary>
        public List<Pl> getQuestionIdsWithMissingFeststellung(int idPk)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pl> list = new List<Pl>();

                try
                {
                    // Both LIKE '' and IS NULL are needed because NULL LIKE '' yields NULL, not
                    // true. Example: Art 'B', Bewertung 50, Durchgefuehrt 1 and Beanstandungen
                    // NULL is returned; the same row with Bewertung 100 is not.
                    list = tortenixDB.Query<Pl>("select id,idfr,art from pl where (art = 'B' or art = 'E') and (Beanstandungen like '' or Beanstandungen is null) and Bewertung != 100 and Durchgefuehrt = 1 and idpk = ?", idPk).
                            ToList();

                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return list;

            }

        }


        /// <summary>
        /// Reads one PLAnhang row by id with all of its columns.
        /// </summary>
        public PLAnhang GetPlAnhangById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                PLAnhang anhang = null;

                try
                {
                    anhang = FirstOrDefault(tortenixDB?.Query<PLAnhang>("SELECT * FROM PLAnhang WHERE id=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }
                return anhang;

            }
        }

        /// <summary>
        /// Returns all PL_Prioritaet rows for one idMD, unsorted; an empty list when none match,
        /// null on error or without a connection.
        /// </summary>
        public List<PL_Prioritaet> GetListPrioByIdMD(int idMD)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<PL_Prioritaet> listPrios;

                try
                {
                    listPrios = tortenixDB?.Query<PL_Prioritaet>("select * from PL_Prioritaet where idmd = ?", idMD);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return listPrios;
            }
        }

        /// <summary>
        /// Returns the text row of one priority in the session's content language, or null when
        /// that language has no row.
        /// </summary>
        public PL_Prioritaet_Bez GetPrioBezByID(int idpl_prioritaet)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                PL_Prioritaet_Bez Prio_Bez;

                try
                {
                    Prio_Bez = FirstOrDefault(tortenixDB?.Query<PL_Prioritaet_Bez>("SELECT * FROM PL_Prioritaet_Bez WHERE IDPL_Prioritaet=? and IDSK=? LIMIT 1", idpl_prioritaet, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return Prio_Bez;
            }
        }


        /// <summary>
        /// Reads one SyAnm row by ID with all columns.
        /// </summary>
        public SyAnm GetSyAnmById(int id)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                SyAnm anm = null;

                try
                {
                    anm = FirstOrDefault(tortenixDB?.Query<SyAnm>("SELECT * FROM SyAnm WHERE ID=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return anm;
            }
        }


        /// <summary>
        /// Reads one SyLiz row by ID.
        /// </summary>
        public SyLiz GetSyLizByID(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                SyLiz lizenz;

                try
                {
                    // Without LIMIT every matching row is read before the helper reduces the list
                    // to one.
                    lizenz = FirstOrDefault(tortenixDB?.Query<SyLiz>("SELECT * FROM SyLiz WHERE ID = ?", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return lizenz;
            }
        }

        /// <summary>
        /// Looks up a SyLiz by its Programm value.
        /// </summary>
        public SyLiz GetSyLizByProgramm(string programm)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                SyLiz lizenz;

                try
                {
                    // LIKE without wildcards matches the whole string but, in SQLite's default
                    // mode, ignores ASCII case; a % or _ inside programm acts as a wildcard, and
                    // the first of several matches is kept.
                    lizenz = FirstOrDefault(tortenixDB?.Query<SyLiz>("SELECT * FROM SyLiz WHERE Programm like ?", programm));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return lizenz;
            }
        }

        /// <summary>
        /// Looks up a SyAnm by Aname with the same LIKE rules as GetSyLizByProgramm: ASCII case is
        /// ignored and % or _ in name act as wildcards, with at most one row read.
        /// </summary>
        public SyAnm GetSyAnmByName(string name)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                SyAnm anm = null;

                try
                {
                    anm = FirstOrDefault(tortenixDB?.Query<SyAnm>("SELECT * FROM SyAnm WHERE Aname like ? LIMIT 1", name));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return anm;
            }
        }


        /// <summary>
        /// Returns the first ST_Bez row of one St in the session's content language, or null when
        /// none exists.
        /// </summary>
        public ST_Bez GetStBezByIdST(int idST)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                ST_Bez stBez = null;

                try
                {
                    stBez = FirstOrDefault(tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=? LIMIT 1", idST, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }

                return stBez;
            }
        }

        /// <summary>
        /// Returns all St ordered by Nummer ascending, each with its ST_Bez rows in the session's
        /// content language.
        /// </summary>
        public List<St> GetAllSt()
        {
            lock (locker)
            {

                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                object[] parameters = new object[0];
                List<St> stList = null;

                try
                {
                    stList = tortenixDB?.Query<St>("SELECT * FROM St order by Nummer asc", parameters);

                    // One extra query runs per St, so 20 St rows cost 21 queries.
                    foreach (St st in stList)
                    {
                        st.ST_Bez = tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=?", st.ID, sessionService.IDContentLanguage);
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling(false, true);
                    return null;
                }
                return stList;
            }
        }


        #endregion
    }
}
