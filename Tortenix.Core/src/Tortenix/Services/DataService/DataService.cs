/*
 * Builds the data models behind the app's screens from the database service, and keeps the
 * list-style models in a per-type cache so that later requests reuse them. Each method ending in
 * Async runs its synchronous builder through Task.Run. A cached builder returns the stored
 * instance unless createNew is true; in that case it rebuilds the model and replaces the stored
 * one through AddToModelCache. Several builders record problems in the shared taskResult, and
 * TaskResultHandling passes that result to the exception handler and then starts a new one.
 * Article data moves from the Pl attachment bytes to a file written by the file service, is read
 * and edited through the Excel parser, and is copied back into Pl.Anhang and saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.UI;
using Tortenix.Core.UI.Captions;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Trace = Tortenix.Core.Utils.Trace;

namespace Tortenix.Services.DataService
{
    /// <summary>
    /// Resolves its database, file and Excel services from the IoC container once, in the
    /// constructor, so those services must be registered before this class is built.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Holds at most one model per model type, keyed by that model's Type, so building the same
        /// type again replaces the earlier entry. ClearModelCache swaps in a new dictionary instead
        /// of emptying this one.
        /// </summary>
        private Dictionary<Type, object> modelCache;
        private readonly IDatabaseService dbManager;
        private readonly IExcelParserService excelService;
        private readonly IFileService fileService;
        /// <summary>
        /// Gathers errors recorded while a model is built. Builders call SetError on it, and
        /// TaskResultHandling reports it and then replaces it. An error set by a builder that does
        /// not call TaskResultHandling stays here until some later call does.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();
        /// <summary>
        /// True only while SaveExcelToPl copies a stream into Pl.Anhang. SaveArticles and
        /// AddArticle return without writing while it is set.
        /// </summary>
        private bool savingExcel;

        #region Properties

        /// <summary>
        /// The constructor assigns a new instance, so this is not null right after construction.
        /// </summary>
        public CreateChecklistData CreateChecklistData { get; set; }

        public QuestionDetailContainerModel QuestionDetailContainerModel { get; set; }

        #endregion

        /// <summary>
        /// The defaults show a message box, with no confirmation, no printed exception and no
        /// rethrow. Callers in this class use these defaults.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>()
                .TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked,
                    rethrowException);
            // A fresh result replaces the one just reported, so the same error is not reported
            // again by the next builder.
            taskResult = new TaskResult<bool>();
        }


        /// <summary>
        /// The services are resolved before the cache is created. A failed Resolve therefore stops
        /// construction before any field is used.
        /// </summary>
        public DataService()
        {
            this.dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            this.fileService = Mvx.IoCProvider.Resolve<IFileService>();
            this.excelService = Mvx.IoCProvider.Resolve<IExcelParserService>();
            this.CreateChecklistData = new CreateChecklistData();
            this.modelCache = new Dictionary<Type, object>();
        }

        public void ResetChecklistTemplateListModel()
        {
            var modelType = typeof(ChecklistTemplateListModel);
            // The template list is missing when it was never built or the cache was cleared, and
            // then there is nothing to deselect.
            if (!modelCache.ContainsKey(modelType) || modelCache[modelType] == null)
            {
                return;
            }

            var model = (ChecklistTemplateListModel) modelCache[modelType];

            if (model == null)
            {
                return;
            }

            // Clears the selection on every template of the cached list, so the next screen that
            // reuses it starts with nothing selected.
            foreach (var template in model.ItemsSource)
            {
                template.IsSelected = false;
            }
        }

        /// <summary>
        /// Access counts as allowed when any Programmrecht position is returned for this right and
        /// program, whatever that record contains.
        /// </summary>
        public bool CheckEditDetailsViewModelAllowed(int idProgramRight, int idSyProg)
        {
            return dbManager.GetProgrammrechtPosByRight(idProgramRight, idSyProg) != null;
        }

        public bool CheckIsHtml_HtmlKommentar(int idpk)
        {
            // Only the isHtml_HtmlKommentar part of the returned value is used. Any other part of
            // it is dropped here.
            return dbManager.GetIsHtmlKommentarKlartext(idpk).isHtml_HtmlKommentar;
        }

        public InfoModel CreateInfoModel()
        {
            var model = new InfoModel();
            // The version comes from the session service on each call, not from a cached model.
            model.AppVersion = Mvx.IoCProvider.Resolve<ISessionService>().AppVersion;
            return model;
        }

        public SettingsModel CreateSettingsModel()
        {
            var model = new SettingsModel();
            // Each call reads the full SK list and the current user's record again; nothing is
            // cached.
            model.SKList = dbManager.GetAllSK();
            model.syAnm =
                dbManager.GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            return model;
        }

        public ResetPasswordModel CreateResetPasswordModel()
        {
            return new ResetPasswordModel();
        }

        public SetNewPasswordModel CreateSetNewPasswordModel()
        {
            var model = new SetNewPasswordModel();
            // Like the settings model, this reads the current local user's record and needs
            // CurrentLocalUser to be set.
            model.syAnm = dbManager.GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            return model;
        }

        public Task<DetailsModel> CreateDetailsModelAsync(int idPk)
        {
            // Runs the synchronous builder on a thread-pool thread. The database calls inside
            // therefore run off the calling thread.
            return Task.Run(() => { return CreateDetailsModel(idPk); });
        }

        private DetailsModel CreateDetailsModel(int idPk)
        {
            // Loads the checklist header and every lookup list the details screen offers, in one
            // pass. Each call reads the database again.
            var model = new DetailsModel();
            model.Pk = dbManager.GetPkByIdForDetails(idPk);
            model.FiList = dbManager.GetAllFi();
            model.AbList = dbManager.GetAllAb();
            model.RvList = dbManager.GetAllRv();
            model.StList = dbManager.GetAllStNichtAenderbar();
            model.PtList = dbManager.GetAllPt();
            model.MDList = dbManager.GetAllMD();
            model.BkList = dbManager.GetAllBk();
            model.VlList = dbManager.GetAllVl();

            model.APProfilFollowUpList = dbManager.GetAllAPProfilFollowUp();

            model.ReportOptions = dbManager.GetProfiles();
            model.ChecklistOptions = dbManager.GetOptionProfiles();

            // The test level choices are a fixed list of three values and are not read from the
            // database.
            model.TestLevels = new List<short> { 1, 2, 3 };

            return model;
        }

        public AdditionalFieldListModel CreateAdditionalFieldListModel(int idFi, int idPk)
        {
            var model = new AdditionalFieldListModel();
            model.Fields = dbManager.CreateAdditionalFieldViewModel(idFi, idPk, !(Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.19")));
            return model;
        }

        public Task<AdditionalFieldListModel> CreateAdditionalFieldListModelAsync(int idFi, int idPk)
        {
            return Task.Run(() => { return CreateAdditionalFieldListModel(idFi, idPk); });
        }

        public Task<CommentModel> CreateCommentModelAsync(int idPk)
        {
            return Task.Run(() => { return CreateCommentModel(idPk); });
        }

        private CommentModel CreateCommentModel(int idPk)
        {
            CommentModel model = new CommentModel();
            // Uses the same header query as the details model, but fills nothing else.
            model.Pk = dbManager.GetPkByIdForDetails(idPk);
            return model;
        }

        public Task<PrivacyNoticeModel> CreatePrivacyNoticeModelAsync()
        {
            return Task.Run(() => { return CreatePrivacyNoticeModel(); });
        }

        private PrivacyNoticeModel CreatePrivacyNoticeModel()
        {
            return new PrivacyNoticeModel();
        }

        public CameraDetailModel CreateCameraDetailModel(int idPLAnhang)
        {
            // No check is made on the lookup result; Picture holds whatever GetPlAnhangById
            // returns for the ID.
            var model = new CameraDetailModel()
            {
                Picture = dbManager.GetPlAnhangById(idPLAnhang)
            };

            return model;
        }

        public CameraModel CreateCameraModel(int idPl)
        {
            Pl pl = null;
            try
            {
                // If the lookup throws, pl stays null and the exception is recorded instead of
                // rethrown, so a model is still returned.
                pl = dbManager.GetPlById(idPl);
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            // hilfsmodell mit derzeiter aufnahme (zu einfrierungszwecke)
            CameraModel model = new CameraModel()
            {
                Pictures = (pl != null && pl.PLAnhang != null) ? pl.PLAnhang : new List<PLAnhang>(),
                SelectedPl = pl,
            };

            // Hands the result to the exception handler whether or not the lookup failed, then
            // resets it.
            TaskResultHandling();

            return model;
        }

        public LoginModel CreateLoginModel(bool createNew = false)
        {
            LoginModel model;
            var modelType = typeof(LoginModel);
            // The cached login model is reused unless createNew is set. A newly built model
            // replaces the cached one.
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                model = (LoginModel) modelCache[modelType];
            }
            else
            {
                model = new LoginModel
                {
                    AppVersion = Mvx.IoCProvider.Resolve<ISessionService>().AppVersion,
                    AppTitle = Mvx.IoCProvider.Resolve<IAppService>().AppTitle
                };
                AddToModelCache(modelType, model);
            }
            return model;
        }

        public Task<RootModel> CreateRootModelAsync(bool createNew = false)
        {
            // Task.Run unwraps the task returned by the async builder, so callers await a
            // RootModel directly.
            return Task.Run(() => { return CreateRootModel(createNew); });
        }

        /// <summary>
        /// Any exception while building is logged, not rethrown, and the method then returns null,
        /// so callers must check for null. The nested checklist list is built with the same
        /// createNew flag, so rebuilding the root also rebuilds that list and its cache entry.
        /// </summary>
        private async Task<RootModel> CreateRootModel(bool createNew = false)
        {
            RootModel model = null;

            try
            {
                var modelType = typeof(RootModel);
                if (!createNew && modelCache.ContainsKey(modelType))
                {
                    model = (RootModel) modelCache[modelType];
                }
                else
                {
                    var checklistsViewModel = new ChecklistDescriptionListViewModel
                    {
                        Model = await CreateChecklistDescriptionListModelAsync(createNew)
                    };
                    model = new RootModel
                    {
                        ChecklistsViewModel = checklistsViewModel
                    };
                    AddToModelCache(modelType, model);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace is not passed on.
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Error: CreateRootModel", ex.Message);
            }
            return model;
        }

        public Task<TextModuleListModel> CreateTextModuleListModelAsync(int idFr,
            bool textbausteineNachAuswahlSchliessen)
        {
            return Task.Run(() => { return CreateTextModuleListModel(idFr, textbausteineNachAuswahlSchliessen); });
        }

        /// <summary>
        /// Creates one text-module view model per Tb of the given Fr. Each one carries the same
        /// close-after-selection flag, and the Fr with its description is looked up separately
        /// after the loop.
        /// </summary>
        private TextModuleListModel CreateTextModuleListModel(int idFr, bool textbausteineNachAuswahlSchliessen)
        {
            var model = new TextModuleListModel();
            var tbList = dbManager.GetTbByIdFr(idFr);
            model.TextModules = new List<TextModuleViewModel>();
            foreach (var tb in tbList)
            {
                var module = new TextModuleViewModel();
                var moduleModel = new TextModuleModel
                {
                    Tb = tb,
                    TextbausteineNachAuswahlSchliessen = textbausteineNachAuswahlSchliessen
                };
                module.Model = moduleModel;
                model.TextModules.Add(module);
            }

            model.Fr = dbManager.GetFrWithBezById(idFr);

            return model;
        }

        public Task<AuditTrackListModel> CreateAuditTrackListModelAsync(UserReturnType userReturnType)
        {
            return Task.Run(() => { return CreateAuditTrackListModelListModel(userReturnType); });
        }

        /// <summary>
        /// Creates one view model per audit tracker returned for the given return type and indexes
        /// it by search key. SearchKeys and ItemsSource keep the database order.
        /// </summary>
        private AuditTrackListModel CreateAuditTrackListModelListModel(UserReturnType userReturnType)
        {
            var syAnmList = dbManager.GetAuditTrackersWithEnum(userReturnType);
            var auditTrackViewModelList = new List<AuditTrackViewModel>();
            var searchKeys = new List<string>();
            var searchDictionary = new Dictionary<string, AuditTrackViewModel>();

            foreach (var syAnmEntry in syAnmList)
            {
                var auditTrackerViewModel = new AuditTrackViewModel
                {
                    Model = new AuditTrackModel
                    {
                        Syanm = syAnmEntry
                    }
                };
                var key = auditTrackerViewModel.GetSearchKey();
                // Dictionary.Add throws when two trackers produce the same search key, and the
                // returned task then faults. This list does not skip duplicate keys the way the
                // checklist list does.
                searchDictionary.Add(key, auditTrackerViewModel);
                searchKeys.Add(key);
                auditTrackViewModelList.Add(auditTrackerViewModel);
            }

            var model = new AuditTrackListModel
            {
                SearchKeys = searchKeys,
                SearchDictionary = searchDictionary,
                ItemsSource = auditTrackViewModelList.ToList()
            };
            return model;
        }

        public QuestionDetailContainerModel CreateQuestionDetailContainerModel(List<BaseQuestionViewModel> questions,
            bool createNew = false)
        {
            // Builds a new container on every call with the given questions. It is neither cached
            // nor read from the cache.
            return new QuestionDetailContainerModel {Questions = questions};
        }

        /// <summary>
        /// Fills QuestionOptions by reflection. Each option row whose Bezeichnung equals a property
        /// name, ignoring case, sets that property. When no rows exist, default options are
        /// returned.
        /// </summary>
        public QuestionOptions GetQuestionOptionenById(int idOptionenWeb)
        {
            var options = new QuestionOptions();

            var optionenWeb = this.dbManager.GetOptionenWebPosByOptionenWebId(idOptionenWeb);

            if (optionenWeb == null)
            {
                return options;
            }

            foreach (PropertyInfo propertyInfo in options.GetType().GetProperties())
            {
                var columName = propertyInfo.Name;

                // When several rows match one property, each is applied in turn, so the last one
                // wins.
                foreach (var webOption in optionenWeb.Where(webOption =>
                    webOption.Bezeichnung.ToUpper().Equals(columName.ToUpper())))
                {
                    // These two names hold numbers and get WertInt unchanged. Every other match is
                    // a flag: WertInt 0 gives false, and 1 or 2, for example, gives true. This
                    // comparison is exact, while the match above ignores case.
                    if (webOption.Bezeichnung == "TextbausteineSprache2IdSk" || webOption.Bezeichnung == "TextbausteineNichtAenderbar")
                    {
                        propertyInfo.SetValue(options, webOption.WertInt, null);
                    }
                    else
                    {
                        propertyInfo.SetValue(options, Convert.ToBoolean(webOption.WertInt), null);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Chooses the question view model from Pl.Art and attaches a QuestionModel holding the
        /// checklist, the position, the options and the shared audit tracker list.
        /// </summary>
        private BaseQuestionViewModel CreateQuestionViewModel(Pk pk, Pl pl, List<object> auditTrackers,
            QuestionOptions options)
        {
            BaseQuestionViewModel question;

            var model = new QuestionModel
            {
                Pl = pl,
                Pk = pk,
                Options = options,
                AuditTrackers = auditTrackers
            };

            // Art selects the question type: E decision, K comment, B evaluation and Z count. Any
            // other value, null included, gives a repeat question of type TWM.
            switch (pl.Art)
            {
                case "E":
                    question = new DecisionQuestionViewModel
                    {
                        Type = FragenTyp.Entscheidung,
                    };
                    break;
                case "K":
                    question = new CommentQuestionViewModel
                    {
                        Type = FragenTyp.Kommentar,
                    };
                    break;
                case "B":
                    question = new EvaluationQuestionViewModel
                    {
                        Type = FragenTyp.Bewertung,
                    };
                    break;
                case "Z":
                    question = new CountQuestionViewModel
                    {
                        Type = FragenTyp.Zaehlung,
                    };
                    break;
                default:
                    question = new RepeatQuestionViewModel
                    {
                        Type = FragenTyp.TWM,
                    };
                    break;
            }

            // Two database queries per question set the text-module and history flags, so a long
            // checklist costs two extra reads per row.
            model.HasTextModules = dbManager.HasTextModules(pl.IDFr);
            model.HasHistory = dbManager.HasHistory(pk.IDFi, pl.IDFr, pl.ID);

            question.Model = model;

            return question;
        }

        public Task<QuestionListModel> CreateQuestionListModelAsync(int idPk, bool createNew = false)
        {
            return Task.Run(() => { return CreateQuestionListModel(idPk, createNew); });
        }

        /// <summary>
        /// Builds the question list for one checklist, or returns the cached one. A cache hit
        /// ignores idPk, so a different checklist needs createNew set to true.
        /// </summary>
        private QuestionListModel CreateQuestionListModel(int idPk, bool createNew = false)
        {
            QuestionListModel model;
            var modelType = typeof(QuestionListModel);
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                model = (QuestionListModel) modelCache[modelType];
            }
            else
            {
                var pk = dbManager.GetPkById(idPk);
                if (pk == null)
                {
                    // For an unknown checklist, null is returned and nothing is cached, so a later
                    // call reads the database again.
                    return null;
                }

                var hashTable =
                    new Dictionary<string, BaseQuestionViewModel>();
                var itemsSource = new List<BaseQuestionViewModel>();
                var searchKeys = new List<string>();

                // The audit tracker list is loaded once and the same list instance is shared by
                // every question.
                var auditTrackers = dbManager.GetAuditTrackers();

                if (pk.Pl != null)
                {
                    // Options come from the checklist's capture option set and are read once. Each
                    // question gets its own shallow copy, so one question's RisikoKo flag does not
                    // show up in the others.
                    var options = GetQuestionOptionenById(pk.IdOptionenWebErfassung);
                    foreach (var pl in pk.Pl)
                    {
                        var optionsCopy = options.ShallowCopy();
                        // RisikoKo is true for any nonzero RisikofaktorKO on the question's Fr;
                        // for example, 5 gives true and 0 gives false. pl.Fr is dereferenced, so
                        // each Pl must have its Fr loaded.
                        optionsCopy.RisikoKo = pl.Fr.RisikofaktorKO != 0;
                        var question = CreateQuestionViewModel(pk, pl, auditTrackers, optionsCopy);
                        itemsSource.Add(question);
                        var key = question.GetSearchKey();
                        searchKeys.Add(key);
                        // Two questions with the same search key make Add throw, and the returned
                        // task then faults.
                        hashTable.Add(key, question);
                    }
                }


                model = new QuestionListModel
                {
                    ItemsSource = itemsSource.OrderBy(entry => entry.Model.Pl.ID).ToList(),
                    SearchKeys = searchKeys,
                    SearchDictionary = hashTable,
                    Pk = pk
                };

                AddToModelCache(modelType, model);
            }

            return model;
        }

        public Task<HistoryListModel> CreateHistoryListModelAsync(FragenTyp questionType, int idFi, int idFr,
            int currentPlId)
        {
            return Task.Run(() => { return CreateHistoryListModel(questionType, idFi, idFr, currentPlId); });
        }

        /// <summary>
        /// Builds the earlier answers for one question in one store. If the Pk list or the Pl list
        /// is missing, Histories is an empty list, not null.
        /// </summary>
        private HistoryListModel CreateHistoryListModel(FragenTyp questionType, int idFi, int idFr, int currentIdPl)
        {
            var model = new HistoryListModel();
            var pkList = dbManager.GetAllPkForHistory(idFi);
            var historyList = new List<HistoryViewModel>();
            if (pkList != null)
            {
                // The Pl lookup is limited to the store and Fr, excludes nothing here itself, and
                // receives the current Pl ID and the Pk list found above.
                var plList = dbManager.GetAllPlForHisotryByIdFr(idFi, idFr, currentIdPl, pkList);
                if (plList != null)
                {
                    foreach (var pl in plList)
                    {
                        var history = new HistoryViewModel();
                        var historyModel = new HistoryModel
                        {
                            Pl = pl
                        };
                        history.Model = historyModel;
                        // Every history entry gets the caller's question type, not a type read
                        // from its own Pl.
                        history.QuestionType = questionType;
                        historyList.Add(history);
                    }
                }
            }

            model.Histories = historyList;
            return model;
        }


        public void AddChecklistToDesriptionListModel(List<Pk> pks)
        {
            // Does nothing unless the checklist list is already cached. New entries are added to
            // the cached instance itself, so every holder of that model sees them.
            if (!modelCache.ContainsKey(typeof(ChecklistDescriptionListModel)))
            {
                return;
            }

            var model = modelCache[typeof(ChecklistDescriptionListModel)] as ChecklistDescriptionListModel;

            // Select is lazy, so each description model, with its database reads, is built inside
            // the loop below.
            var newDescriptionModels = pks.Select(CreateChecklistDescriptionModel);
            foreach (var descriptionModel in newDescriptionModels)
            {
                // One trace line is written per added checklist.
                Trace.Info("Checkliste erstellt");
                var descriptionViewModel = new ChecklistDescriptionViewModel();
                descriptionViewModel.Model = descriptionModel;

                if (model != null)
                {
                    model.ItemsSource.Add(descriptionViewModel);

                    var key = descriptionViewModel.GetSearchKey();
                    model.SearchKeys.Add(key);
                    // Like the initial build, a duplicate key stays in the list but only the first
                    // is reachable through the dictionary.
                    if (!model.SearchDictionary.ContainsKey(key))
                    {
                        model.SearchDictionary.Add(key, descriptionViewModel);
                    }
                }
            }

            // Subscribers receive the changed list model through the messenger. This also happens
            // when pks is empty.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new ModelChangedMessage(this, model,
                typeof(ChecklistDescriptionListViewModel)));
        }

        public Task<ChecklistDescriptionListModel> CreateChecklistDescriptionListModelAsync
            (bool createNew = false)
        {
            return Task.Run(() => { return CreateChecklistDescriptionListModel(createNew); });
        }

        /// <summary>
        /// On any exception the error is logged and the method returns the empty model created at
        /// the top. Its lists are not filled, and nothing is cached in that case.
        /// </summary>
        private ChecklistDescriptionListModel CreateChecklistDescriptionListModel(bool createNew = false)
        {
            ChecklistDescriptionListModel model = new ChecklistDescriptionListModel();
            var modelType = typeof(ChecklistDescriptionListModel);
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                try
                {
                    // A failed cast here leaves the empty model from the top, and it is logged
                    // instead of thrown.
                    model = (ChecklistDescriptionListModel)modelCache[modelType];
                }
                catch (Exception e)
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("DataService.CreateChecklistDescriptionListModel createNew = false Error: " + e.InnerException?.ToString(), "DataService.CreateChecklistDescriptionListModel createNew = false");
                }

            }
            else
            {
                try
                {
                    var pks = dbManager.GetAllPk();
                    var itemsSource = new List<ChecklistDescriptionViewModel>();
                    var hashTable = new Dictionary<string, ChecklistDescriptionViewModel>();
                    var searchKeys = new List<string>();

                    // Each Pk becomes a description model and then a view model. Every entry is
                    // listed, but for a repeated search key the dictionary keeps only the first.
                    foreach (var descriptionViewModel in pks.Select(CreateChecklistDescriptionModel)
                        .Select(description => new ChecklistDescriptionViewModel {Model = description}))
                    {
                        itemsSource.Add(descriptionViewModel);
                        var key = descriptionViewModel.GetSearchKey();
                        searchKeys.Add(key);

                        if (!hashTable.ContainsKey(key))
                        {
                            hashTable.Add(key, descriptionViewModel);
                        }
                    }

                    model = new ChecklistDescriptionListModel
                    {
                        ItemsSource = itemsSource,
                        SearchKeys = searchKeys,
                        SearchDictionary = hashTable
                    };
                    // The sort choices come from the caption table: each entry's key becomes the
                    // sort type, and its value is turned into display text through
                    // CaptionsManager.
                    var sortModels =
                        ViewCaptions.ChecklistOverView_SortItemCaptions.Select(
                                kv => new SortItem
                                {
                                    SortType = kv.Key,
                                    Description = CaptionsManager.Instance.GetText(kv.Value)
                                })
                            .ToList();

                    model.SortItems = sortModels;

                    AddToModelCache(modelType, model);
                }
                catch (Exception ex)
                {
                    // Only the inner exception is logged, so an exception without one is logged
                    // with an empty detail.
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("DataService.CreateChecklistDescriptionListModel createNew = true Error: " + ex.InnerException?.ToString(), "DataService.CreateChecklistDescriptionListModel createNew = true");
                }

            }

            return model;
        }

        public Task<ChecklistDescriptionModel> CreateChecklistDescriptionModelAsync(Pk pk)
        {
            return Task.Run(() => { return CreateChecklistDescriptionModel(pk); });
        }

        public Task<ChecklistDescriptionModel> CreateChecklistDescriptionModelAsync(int idPk)
        {
            return Task.Run(() => { return CreateChecklistDescriptionModel(idPk); });
        }

        /// <summary>
        /// Records each problem it finds, such as a null Pk, a null Fi or a missing NummerAlpha, in
        /// taskResult and reports it at the end. It still returns a partly filled model.
        /// </summary>
        public ChecklistDescriptionModel CreateChecklistDescriptionModel(Pk pk)
        {
            var model = new ChecklistDescriptionModel
            {
                Pk = pk,
                States = dbManager.GetAllStNichtAenderbar()
            };
            if (pk != null)
            {
                if (pk.Fi != null)
                {
                    if (AppSettings.ServerVersion < new Version("5.8.0.0"))
                    {
                        model.StoreID = pk.Fi.Nummer.ToString();
                    }
                    else
                    {
                        if (pk.Fi.NummerAlpha != null) 
                        {
                            model.StoreID = pk.Fi.NummerAlpha;
                        }
                        else
                        {
                            model.StoreID = "";
                            taskResult.SetError(ErrorCode.OTHER_ERROR, "Rootview Fi.NummerAlpha ist nicht befuellt. Fi.bez = " + pk.Fi.Bezeichnung, "");
                        }
                    }
                    // Store texts are trimmed, and a null text becomes an empty string instead of
                    // staying null.
                    model.StoreDescription = pk.Fi.Bezeichnung != null
                        ? pk.Fi.Bezeichnung.Trim()
                        : string.Empty;
                    model.StoreCity = pk.Fi.Ort != null ? pk.Fi.Ort.Trim() : string.Empty;
                    model.StoreStreet = pk.Fi.Strasse != null ? pk.Fi.Strasse.Trim() : string.Empty;
                }
                else
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, "Fi null in Methode DataService CreateChecklistDescriptionModel(Pk pk)", "");
                }

                model.ChecklistTestDate = pk.Pruefdatum;
                model.ChecklistID = pk.ID;
                model.IdServer = pk.IdServer;
                // The state and test-type texts each need their own lookups. An unknown id gives
                // an empty string.
                model.CheckListState = GetStBezByStId(pk.Status);
                model.Template = pk.CKBezeichnung != null ? pk.CKBezeichnung.Trim() : string.Empty;
                model.CheckListInfoImage = pk.AufServerAktuell;
                model.TestType = GetPtBezByIdPt(pk.IDPt);
            }
            else {
                taskResult.SetError(ErrorCode.OTHER_ERROR, "Pk null in Methode DataService CreateChecklistDescriptionModel(Pk pk)", "");
            }
            // Reports every error recorded above in one call and resets the result, even when
            // there was none.
            TaskResultHandling();
            return model;
        }

        public ChecklistDescriptionModel CreateChecklistDescriptionModel(int id)
        {
            // pk and pk.Fi are dereferenced without checks, so an unknown id or a Pk without Fi
            // throws from here.
            var pk = dbManager.GetPkById(id);
            var model = new ChecklistDescriptionModel
            {
                Pk = pk,
                States = dbManager.GetAllStNichtAenderbar(),
                StoreDescription = pk.Fi.Bezeichnung != null ? pk.Fi.Bezeichnung.Trim() : string.Empty,
                StoreCity = pk.Fi.Ort != null ? pk.Fi.Ort.Trim() : string.Empty,
                StoreStreet = pk.Fi.Strasse != null ? pk.Fi.Strasse.Trim() : string.Empty,
                ChecklistTestDate = pk.Pruefdatum,
                ChecklistID = pk.ID,
                IdServer = pk.IdServer,
                CheckListState = GetStBezByStId(pk.Status),
                Template = pk.CKBezeichnung != null ? pk.CKBezeichnung.Trim() : string.Empty,
                CheckListInfoImage = pk.AufServerAktuell,
                TestType = GetPtBezByIdPt(pk.IDPt)
            };
            if (AppSettings.ServerVersion < new Version("5.8.0.0"))
            {
                model.StoreID = pk.Fi.Nummer.ToString();
            }
            else
            {
                if (pk.Fi.NummerAlpha != null)
                {
                    model.StoreID = pk.Fi.NummerAlpha;
                }
                else
                {
                    model.StoreID = "";
                    // This method does not call TaskResultHandling, so this error is reported by
                    // whichever call next runs it.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, "Rootview Fi.NummerAlpha ist nicht befuellt. Fi.bez = " + pk.Fi.Bezeichnung, "");
                }
            }
            return model;
        }

        public Task<CreateChecklistModel> CreateCreateChecklistModelAsync(bool createNew = false)
        {
            return Task.Run(() => { return CreateCreateChecklistModel(createNew); });
        }

        public CreateChecklistModel CreateCreateChecklistModel(bool createNew = false)
        {
            CreateChecklistModel model;
            var modelType = typeof(CreateChecklistModel);
            // Allow "RV-ID" restricted access for CreateChecklist. To work the cache have to be invalidate as user is different each login probably.
            Tortenix.Core.Database.Tables.SyAnm syAnm = dbManager.GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            // On a cache hit, the inspector list keeps whatever restriction applied to the user
            // who was current when it was built.
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                model = (CreateChecklistModel) modelCache[modelType];
            }
            else
            {
                model = new CreateChecklistModel
                {
                    Inspectors = this.dbManager.GetAllRv(),
                    Profiles = this.dbManager.GetProfiles(),
                    OptionProfiles = this.dbManager.GetOptionProfiles()
                };
                // Allow "RV-ID" restricted access for CreateChecklist. To work the cache have to be invalidate as user is different each login probably.
                if (syAnm.EinschraenkungRV)
                {
                    // With the restriction on, the inspector list shrinks to the one whose ID
                    // equals RestrictSHDetektiv. If none matches, the full list stays.
                    // SingleOrDefault throws if two inspectors share that ID.
                    Tortenix.Core.Database.Tables.Rv rvAccess = model.Inspectors.SingleOrDefault(entry => entry.ID == syAnm.RestrictSHDetektiv);
                    if (rvAccess != null)
                    {
                        model.Inspectors = new List<Tortenix.Core.Database.Tables.Rv> { rvAccess };
                    }
                }
                AddToModelCache(modelType, model);
            }
            return model;
        }

        public Task<StoreListModel> CreateStoreListModelAsync(bool createNew = false)
        {
            return Task.Run(() => { return CreateStoreListModel(createNew); });
        }

        /// <summary>
        /// Builds the store list, or returns the cached one. Both paths write a trace line, so the
        /// log shows whether the cache was used.
        /// </summary>
        private StoreListModel CreateStoreListModel(bool createNew = false)
        {
            StoreListModel model;
            var modelType = typeof(StoreListModel);
            Trace.Info("Storelistmodel call");
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                Trace.Info("Storelistmodel aus Cache");
                model = (StoreListModel) modelCache[modelType];
            }
            else
            {
                var stores = this.dbManager.GetAllFi();
                var itemsSource = new List<StoreViewModel>();
                var searchKeys = new List<string>();
                var hashTable = new Dictionary<string, StoreViewModel>();

                foreach (var store in stores)
                {
                    var storeViewModel = new StoreViewModel
                    {
                        Model = new StoreModel
                        {
                            Store = store
                        }
                    };
                    var key = storeViewModel.GetSearchKey();
                    // Two stores with the same search key make Add throw, and the returned task
                    // faults.
                    hashTable.Add(key, storeViewModel);
                    searchKeys.Add(key);
                    itemsSource.Add(storeViewModel);
                }

                //sort data by ItemNo
                model = new StoreListModel
                {
                    SearchKeys = searchKeys,
                    SearchDictionary = hashTable
                };
                // Sorting follows the web option FilialnummerAlphanumerisch. WertInt 1 sorts by
                // NummerAlpha as text; any other value, or a missing option, sorts by the numeric
                // Nummer. For example, 9 and 10 sort as 9, 10 by number but as "10", "9" as text.
                OptionenWebPos optionenWebPos = dbManager.GetOptionenWebPos("FilialnummerAlphanumerisch", 3);
                if (optionenWebPos?.WertInt == 1) {
                    model.ItemsSource = itemsSource.OrderBy(entry => entry.Model.Store.NummerAlpha).ToList();
                } else
                {
                    model.ItemsSource = itemsSource.OrderBy(entry => entry.Model.Store.Nummer).ToList();
                }

                AddToModelCache(modelType, model);
            }

            return model;
        }

        public Task<ChecklistTemplateListModel> CreateChecklistTemplateListModelAsync(bool createNew = false)
        {
            return Task.Run(() => { return CreateChecklistTemplateListModel(createNew); });
        }

        private ChecklistTemplateListModel CreateChecklistTemplateListModel(bool createNew = false)
        {
            ChecklistTemplateListModel model;
            var modelType = typeof(ChecklistTemplateListModel);
            if (!createNew && modelCache.ContainsKey(modelType))
            {
                model = (ChecklistTemplateListModel)modelCache[modelType];
            }
            else
            {
                // The stopwatch only feeds the two timing traces. The first covers loading the
                // headers, and the restarted one covers building the view models.
                Stopwatch stopwatch = Stopwatch.StartNew();
                var cks = this.dbManager.GetCks();
                Trace.Info("Template 1: " + stopwatch.ElapsedMilliseconds.ToString());
                var templateViewModels = new List<ChecklistTemplateViewModel>();
                var searchKeys = new List<string>();
                var hashTable = new Dictionary<string, ChecklistTemplateViewModel>();
                stopwatch = Stopwatch.StartNew();
                foreach (var ck in cks)
                {
                    // A template is skipped, with a log entry, when any of its four lookups is
                    // missing. A template with a null Bezeichnung is skipped without one.
                    Ab_Bez ab_bez = this.dbManager.GetAbBez(ck.IDAb);
                    PT_Bez pt_bez = this.dbManager.GetPTBezById(ck.IDPt);
                    VL_Bez vl_bez = this.dbManager.getVlBezByID(ck.IDVl);
                    BK_Bez bk_bez = this.dbManager.getBkBezByID(ck.IDBk);
                    string description = ck.Bezeichnung;
                    if (ab_bez == null){
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Checklistenvorlage " + description + " konnte nicht geladen werden!" + System.Environment.NewLine + "Das Feld AB_Bez ist null", "Checklistenvorlage ist unvollstaendig");
                        continue;
                    }
                    if (pt_bez == null)
                    {
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Checklistenvorlage " + description + " konnte nicht geladen werden!" + System.Environment.NewLine + "Das Feld PT_Bez ist null", "Checklistenvorlage ist unvollstaendig");
                        continue;
                    }
                    if (vl_bez == null)
                    {
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Checklistenvorlage " + description + " konnte nicht geladen werden!" + System.Environment.NewLine + "Das Feld VL_Bez ist null", "Checklistenvorlage ist unvollstaendig");
                        continue;
                    }
                    if (bk_bez == null)
                    {
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Checklistenvorlage " + description + " konnte nicht geladen werden!" + System.Environment.NewLine + "Das Feld BK_Bez ist null", "Checklistenvorlage ist unvollstaendig");
                        continue;
                    }
                    if (description != null)
                    {
                        // These repeat two of the lookups made above, so each template that is
                        // kept costs two more database reads.
                        var department = this.dbManager.GetAbBez(ck.IDAb).Bezeichnung;
                        var type = this.dbManager.GetPTBezById(ck.IDPt).Bezeichnung;
                        description = description.Trim();
                        var templateModel = new ChecklistTemplateModel
                        {
                            ID = ck.ID,
                            Department = department,
                            Description = description,
                            TestType = type,
                            ChecklistHeader = ck
                        };
                        var template = new ChecklistTemplateViewModel {Model = templateModel};
                        var key = template.GetSearchKey();
                        searchKeys.Add(key);
                        // Two templates with the same search key make Add throw, and the returned
                        // task faults.
                        hashTable.Add(key, template);
                        templateViewModels.Add(template);
                    }
                }
                Trace.Info("Template 2: " + stopwatch.ElapsedMilliseconds.ToString());
                // ItemsSource is sorted by FirstRow, while SearchKeys keep the order in which the
                // headers were loaded.
                model = new ChecklistTemplateListModel
                {
                    SearchKeys = searchKeys,
                    SearchDictionary = hashTable,
                    ItemsSource = templateViewModels.OrderBy(entry => entry.FirstRow).ToList()
                };

                AddToModelCache(modelType, model);
            }

            return model;
        }

        public Task<ArticleListModel> CreateArticleListModelAsync(int idPl)
        {
            return Task.Run(() => { return CreateArticleListModel(idPl); });
        }

        public ArticleListModel CreateArticleListModel(int idPl)
        {
            ArticleListModel model = null;
            // The attachment stored on the Pl is the source of the article list.
            var pl = dbManager.GetPlById(idPl);

            // Without a Pl or an attachment, null is returned and no message is shown.
            if (pl?.Anhang == null)
            {
                return null;
            }

            // Deletes any file of that name in the article directory before the attachment bytes
            // are written out again.
            fileService.DeleteFile(pl.AnhangName, fileService.ArticleDirectoryPath);

            var writeFileRespone = fileService.WriteFile(pl.Anhang, pl.AnhangName, fileService.ArticleDirectoryPath, true, true);
            var excelexport = excelService.CreateArticlesFromExcel(writeFileRespone.FilePath, pl, writeFileRespone.FileStream);

            // The parser has finished with the stream at this point, so it is disposed and
            // cleared. The file stays on disk at FilePath, which the model keeps as XlsPath for
            // later saves.
            writeFileRespone.FileStream.DisposeIfDisposable();
            writeFileRespone.FileStream = null;

            if (excelexport.Success)
            {
                model = new ArticleListModel
                {
                    ItemsSource = excelexport.Result,
                    Pl = pl,
                    XlsPath = writeFileRespone.FilePath
                };
            }
            else
            {
                // A parse failure is recorded with the parser's exception and message, reported
                // just below, and the method then returns null.
                taskResult.SetError(ErrorCode.OTHER_ERROR, excelexport.Exception, excelexport.ErrorMessage);
            }

            TaskResultHandling();

            return model;
        }

        public Task<ArticleModel> CreateArticleModelFromEanAsync(ArticleModel model, decimal ean, int idPk)
        {
            return Task.Run(() => { return CreateArticleModelFromEan(model, ean, idPk); });
        }

        public ArticleModel CreateArticleModelFromEan(ArticleModel model, decimal ean, int idPk)
        {
            if (model == null)
            {
                return null;
            }

            // The scanned number is tried as Nummer, then as Yean, then as InterneNummer, stopping
            // at the first hit. If none matches, null is returned.
            Artikel dbArticle = this.dbManager.GetArtikelByNumber(ean, idPk);
            if (dbArticle != null)
            {
                // The first field is pointed at the column that matched, and the article's value
                // in that column is set to the scanned number, so fillArticleModel copies the
                // scanned value into that field. Fields must hold at least one entry.
                model.Fields[0].Model.TableField = "Nummer";
                dbArticle.Nummer = ean;

                model = this.fillArticleModel(model, dbArticle);
                return model;
            }

            if (Constants.IsContainerApp && AppSettings.ServerVersion < new Version("5.0.1.9"))
            {
                return null;
            }

            dbArticle = this.dbManager.GetArtikelByYean(ean, idPk);
            if (dbArticle != null)
            {
                model.Fields[0].Model.TableField = "Yean";
                dbArticle.Yean = ean;

                model = this.fillArticleModel(model, dbArticle);
                return model;
            }

            dbArticle = this.dbManager.GetArtikelByInterneNummer(ean, idPk);
            if (dbArticle != null)
            {
                model.Fields[0].Model.TableField = "InterneNummer";
                dbArticle.InterneNummer = ean;

                model = this.fillArticleModel(model, dbArticle);
                return model;
            }

            return null;
        }


        /// <summary>
        /// Copies every Artikel property whose name equals a field's TableField into that field's
        /// text. Properties with no matching field are ignored. A null property value leaves the
        /// field empty.
        /// </summary>
        private ArticleModel fillArticleModel(ArticleModel model, Artikel dbArticle)
        {
            var props = typeof(Artikel).GetProperties();
            foreach (var info in props)
            {
                // When several fields share a TableField, only the first of them gets the value;
                // the others stay unchanged.
                var articleField =
                    model.Fields.FirstOrDefault(f =>
                        f.Model.TableField != null && f.Model.TableField.Equals(info.Name));
                if (articleField == null) continue;
                var i = model.Fields.IndexOf(articleField);
                articleField.Content = info.GetValue(dbArticle)?.ToString() ?? string.Empty;
                // Writes the updated field back at its own index in the collection.
                model.Fields[i] = articleField;
            }

            return model;
        }

        public ArticleModel CreateLabelArticleModelFromExcel(string xlsPath, Pl pl)
        {
            if (pl == null)
            {
                return null;
            }

            // Writes the attachment out again, as CreateArticleListModel does, and hands the file
            // path and its stream to the parser, which builds one label article.
            fileService.DeleteFile(pl.AnhangName, fileService.ArticleDirectoryPath);

            var writeFileRespone = fileService.WriteFile(pl.Anhang, pl.AnhangName, fileService.ArticleDirectoryPath, true, true);
            var response = excelService.CreateLabelArticleModelFromExcel(writeFileRespone.FilePath, pl, writeFileRespone.FileStream);

            // The stream is released once the parser returns. The parser's result is returned
            // unchanged, whether or not it is null.
            writeFileRespone.FileStream.DisposeIfDisposable();
            writeFileRespone.FileStream = null;

            return response;
        }

        public Task<ArticleModel> CreateLabelArticleModelFromExcelAsync(string xlsPath, Pl pl)
        {
            return Task.Run(() => { return CreateLabelArticleModelFromExcel(xlsPath, pl); });
        }

        public Pl SaveArticles(ObservableCollection<ArticleViewModel> articles, Pl pl, string xlsPath)
        {
            Trace.Info("--- EXCEL -----");
            // Returns pl unchanged when pl or articles is null, or while another save is copying.
            if (pl == null || articles == null || savingExcel)
            {
                return pl;
            }

            // The same open stream is written by the Excel service and then read back by
            // SaveExcelToPl, so the bytes stored on the Pl are the ones just written.
            using (var excelFileStream = fileService.GetFileStream(xlsPath))
            {
                this.excelService.SaveArticlesToExcel(articles, xlsPath, excelFileStream);
                pl = this.SaveExcelToPl(excelFileStream, pl);
            }

            return pl;
        }

        public Task<Pl> SaveArticlesAsync(ObservableCollection<ArticleViewModel> articles, Pl pl, string xlsPath)
        {
            return Task.Run(() => { return SaveArticles(articles, pl, xlsPath); });
        }

        public Task AddArticleAsync(ObservableCollection<ArticleViewModel> articles, ArticleViewModel newArticle, Pl pl)
        {
            return Task.Run(() => { AddArticle(articles, newArticle, pl); });
        }

        public void AddArticle(ObservableCollection<ArticleViewModel> articles, ArticleViewModel newArticle, Pl pl)
        {
            // Does nothing without a Pl or while a save is copying. A null newArticle is not
            // checked.
            if (pl == null || savingExcel)
            {
                return;
            }

            // The target file is the path named by the new article's model. SaveExcelToPl changes
            // pl in place, so its return value is not needed here.
            using (var excelFileStream = fileService.GetFileStream(newArticle.Model.ExcelFielPath))
            {
                this.excelService.AddArticleToExcel(newArticle, newArticle.Model.ExcelFielPath, excelFileStream);
                this.SaveExcelToPl(excelFileStream, pl);
            }
        }

        /// <summary>
        /// Sets savingExcel for the duration of the copy, so SaveArticles and AddArticle return
        /// without writing while it is set. The flag is also cleared when Read, ToArray or
        /// UpdateEntry throws.
        /// </summary>
        private Pl SaveExcelToPl(Stream excelFileStream, Pl pl)
        {
            savingExcel = true;
            try
            {
            if (excelFileStream != null)
            {
                // Reading starts at offset 0, whatever position the Excel service left the stream
                // at.
                excelFileStream.Position = 0;
                // The buffer takes the whole stream length, so one Read usually fills it; the loop
                // covers streams that return fewer bytes per call.
                var buffer = new byte[excelFileStream.Length];
                using (var ms = new MemoryStream())
                {
                    int read;
                    while ((read = excelFileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }

                    ms.Dispose();
                    // MemoryStream.ToArray still returns the written bytes after Dispose, so the
                    // copy becomes the new attachment.
                    var array = ms.ToArray();
                    pl.Anhang = array;
                    excelFileStream.Dispose();
                    // Saves the Pl with its new attachment to the database.
                    this.dbManager.UpdateEntry(pl);
                }
            }

            }
            finally
            {
                savingExcel = false;
            }
            return pl;
        }

        public Task<SignatureListModel> CreateSignatureListModelAsync(int idPk, int idFi)
        {
            return Task.Run(() => { return CreateSignatureListModel(idPk, idFi); });
        }

        public SignatureListModel CreateSignatureListModel(int idPk, int idFi)
        {
            var signatureViewModels = dbManager.CreateSignatureListViewModel(idFi, idPk, !(Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.19")));
            var model = new SignatureListModel
            {
                ItemsSource = signatureViewModels
            };
            return model;
        }

        public void ClearModelCache()
        {
            // Later builders find an empty cache and rebuild. Models handed out earlier keep
            // working but are no longer returned from the cache.
            modelCache = new Dictionary<Type, object>();
        }

        public void CloseDatabases()
        {
            // Closing is passed on to the database service; no cached model is cleared here.
            dbManager.CloseDatabases();
        }

        public void CloseTortenixDatabase()
        {
            dbManager.CloseTortenixDatabase();
        }

        public void CloseLocalUserDatabase()
        {
            dbManager.CloseLocalUserDatabase();
        }

        /// <summary>
        /// Replaces an existing entry of the same type or adds a new one. An exception from Add is
        /// traced and swallowed, so the caller still gets its model even if it was not cached.
        /// </summary>
        private void AddToModelCache(Type modelType, object model)
        {
            if (modelCache.ContainsKey(modelType))
            {
                modelCache[modelType] = model;
            }
            else
            {
                try {
                    modelCache.Add(modelType, model);
                } catch (Exception ex) {
                    Trace.Info(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Uses two lookups: the state for the given value, then that state's description by its
        /// ID. Either lookup missing gives an empty string; otherwise the text is trimmed.
        /// </summary>
        public string GetStBezByStId(int id)
        {
            string status = string.Empty;
            St state = dbManager.GetStByState(id);
            if (state != null)
            {
                ST_Bez stBez = dbManager.GetStBezByIdST(state.ID);

                if (stBez != null)
                {
                    status = stBez.Bezeichnung.Trim();
                }
            }

            return status;
        }

        public string GetPtBezByIdPt(int idPt)
        {
            string testArt = string.Empty;
            // An unknown test type gives an empty string; a found description is trimmed.
            PT_Bez ptBez = this.dbManager.GetPTBezById(idPt);
            if (ptBez != null)
            {
                testArt = ptBez.Bezeichnung.Trim();
            }

            return testArt;
        }

        public string GetAbBezByIdAb(int idAb)
        {
            string abText = "";
            // Unlike the state and test-type lookups, this description is returned without
            // trimming.
            Ab_Bez abBez = this.dbManager.GetAbBez(idAb);
            if (abBez != null)
            {
                abText = abBez.Bezeichnung;
            }

            return abText;
        }

        public List<Ck> GetCks()
        {
            return dbManager.GetCks();
        }
    }
}
