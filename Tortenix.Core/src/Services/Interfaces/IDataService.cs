/*
 * Declares the layer that builds the app's model objects and their view models, plus a few name
 * lookups, article saving and closing of the databases. Most builders come as a synchronous member
 * and a Task-returning member with the same parameters. Several take a createNew flag, which is
 * false unless the caller passes it. Two members, CreateChecklistData and
 * QuestionDetailContainerModel, are settable properties rather than builder methods, so callers
 * can assign them between calls.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Tortenix.Core.Models;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;
using Tortenix.Services.DataService;
using System.Collections.ObjectModel;

namespace Tortenix.Core.Services.Interfaces
{
    public interface IDataService
    {
        InfoModel CreateInfoModel();
        SettingsModel CreateSettingsModel();
        ResetPasswordModel CreateResetPasswordModel();
        SetNewPasswordModel CreateSetNewPasswordModel();

        /// <summary>
        /// Takes idFi before idPk, while CreateSignatureListModelAsync below takes idPk before
        /// idFi; both are plain ints, so swapped arguments still compile.
        /// </summary>
        AdditionalFieldListModel CreateAdditionalFieldListModel(int idFi, int idPk);
        Task<AdditionalFieldListModel> CreateAdditionalFieldListModelAsync(int idFi, int idPk);
        
        Task<SignatureListModel> CreateSignatureListModelAsync(int idPk, int idFi);
        Task<DetailsModel> CreateDetailsModelAsync(int idPk);
        Task<CommentModel> CreateCommentModelAsync(int idPk);
        Task<PrivacyNoticeModel> CreatePrivacyNoticeModelAsync();
        CameraModel CreateCameraModel(int idPL );
        CameraDetailModel CreateCameraDetailModel(int idPlAnhang);

        LoginModel CreateLoginModel(bool createNew = false);
        Task<RootModel> CreateRootModelAsync(bool createNew = false);
        CreateChecklistData CreateChecklistData { get; set; }

        CreateChecklistModel CreateCreateChecklistModel(bool createNew = false);
        Task<CreateChecklistModel> CreateCreateChecklistModelAsync(bool createNew = false);
        Task<StoreListModel> CreateStoreListModelAsync(bool createNew = false);
        Task<ChecklistTemplateListModel> CreateChecklistTemplateListModelAsync(bool createNew = false);
        Task<ChecklistDescriptionListModel> CreateChecklistDescriptionListModelAsync(bool createNew = false);
        /// <summary>
        /// Four overloads build a ChecklistDescriptionModel, either from an already loaded Pk or
        /// from an int id, and each of those either directly or as a Task.
        /// </summary>
        Task<ChecklistDescriptionModel> CreateChecklistDescriptionModelAsync(Pk pk);
        Task<ChecklistDescriptionModel> CreateChecklistDescriptionModelAsync(int idPk);
        ChecklistDescriptionModel CreateChecklistDescriptionModel(int id);
        ChecklistDescriptionModel CreateChecklistDescriptionModel(Pk pk);

        Task<QuestionListModel> CreateQuestionListModelAsync(int idPk, bool createNew = false);
      
        /// <summary>
        /// Settable next to CreateQuestionDetailContainerModel, which builds the same type from a
        /// list of BaseQuestionViewModel items.
        /// </summary>
        QuestionDetailContainerModel QuestionDetailContainerModel { get; set; }

        QuestionDetailContainerModel CreateQuestionDetailContainerModel(List<BaseQuestionViewModel> questions, bool createNew = false);

        Task<TextModuleListModel> CreateTextModuleListModelAsync(int idFr, bool textbausteineNachAuswahlSchliessen);
        Task<AuditTrackListModel> CreateAuditTrackListModelAsync(Utils.Enums.UserReturnType userReturnType);
        Task<HistoryListModel> CreateHistoryListModelAsync(Utils.Enums.FragenTyp questionType, int idFi, int idFr, int currentPlId);

        /// <summary>
        /// Takes an existing ArticleModel along with the code. An int cannot hold a 13-digit value
        /// such as 4012345678901 because it is above 2,147,483,647, while decimal keeps every digit
        /// exact.
        /// </summary>
        ArticleModel CreateArticleModelFromEan(ArticleModel model,  decimal ean, int idPk);
        Task<ArticleModel> CreateArticleModelFromEanAsync(ArticleModel model,  decimal ean, int idPk);
        ArticleModel CreateLabelArticleModelFromExcel(string xlsPath, Pl pl);
        Task<ArticleModel> CreateLabelArticleModelFromExcelAsync(string xlsPath, Pl pl);
        Task<ArticleListModel> CreateArticleListModelAsync(int idPl);
        ArticleListModel CreateArticleListModel(int idPl);
        
        /// <summary>
        /// Takes a Pl and returns a Pl; the signature does not say whether the returned object is
        /// the same instance that was passed in.
        /// </summary>
        Pl SaveArticles(ObservableCollection<ArticleViewModel> articles, Pl pl,string xlsPath);
        Task<Pl> SaveArticlesAsync(ObservableCollection<ArticleViewModel> articles, Pl pl,string xlsPath);
        /// <summary>
        /// Receives the ObservableCollection itself rather than a copy of its items, so changes
        /// made to it are visible to anything observing that collection.
        /// </summary>
        void AddArticle(ObservableCollection<ArticleViewModel> articles, ArticleViewModel newArticle, Pl pl);
        Task AddArticleAsync(ObservableCollection<ArticleViewModel> articles, ArticleViewModel newArticle, Pl pl);

        string GetAbBezByIdAb(int idAb);
        string GetPtBezByIdPt(int idPt);
        string GetStBezByStId(int id);
        void AddChecklistToDesriptionListModel(List<Pk> pks);
        void ClearModelCache();

        /// <summary>
        /// All three return void here, while the IDatabaseService members with the same names
        /// return bool, so their success value does not reach callers of this interface.
        /// </summary>
        void CloseDatabases();
        void CloseTortenixDatabase();
        void CloseLocalUserDatabase();
        void ResetChecklistTemplateListModel();

        /// <summary>
        /// Takes the same pair of ids, a program right and a program, that
        /// IDatabaseService.GetProgrammrechtPosByRight accepts.
        /// </summary>
        bool CheckEditDetailsViewModelAllowed(int idProgramRight, int idSyProg);

        bool CheckIsHtml_HtmlKommentar(int idpk);
        List<Ck> GetCks();
        QuestionOptions GetQuestionOptionenById(int idOptionenWeb);
    }
}
