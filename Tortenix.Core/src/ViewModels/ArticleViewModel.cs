/*
 * Edits a single article, either one passed in from the list or a new one built from an Excel
 * file, as a list of field view models. A barcode scan or the check button looks up an article by
 * its number and replaces the model when one is found. Saving checks the expiry date and the
 * fields. It then publishes AddArticleMessage or UpdateArticleMessage for ArticleListViewModel and
 * closes the view, and back triggers the same save. The same class also serves as a list item,
 * whose IsSelected raises SelectionChanged for the list's counter.
 */
using System;
using MvvmCross.Commands;
using Tortenix.Core.Models;
using System.Collections.Generic;
using System.Linq;
using Tortenix.Core.Services.Interfaces;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Services.Messages;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Tortenix.Core.Database.Tables;
using System.Globalization;
using Tortenix.Core.Utils;
using System.Windows.Input;
using static MvvmCross.Mvx;
using System.Linq.Expressions;

namespace Tortenix.Core.ViewModels
{
    public class ArticleViewModel : BaseTortenixViewModel<ArticleModel, ArticleParameter>
    {
        /// <summary>
        /// The parameter is kept so that IDPl is available for the Pk lookup and ListIndex can be
        /// returned in UpdateArticleMessage.
        /// </summary>
        private ArticleParameter parameter;
        private bool selected;
        private bool scanable;
        private bool newArticle;
        private string content;
        /// <summary>
        /// Cleared at the start of each save and set again when the save is refused, so that back
        /// tries again.
        /// </summary>
        public bool bSaveArticle = true;


        private List<ArticleFieldViewModel> fields;

        private MvxCommand scanArticle;
        private MvxCommand checkArticleNumber;
        private MvxCommand saveArticle;

        private bool isScanning;
        private string barcode;


        public ArticleViewModel()
        {
        }

        /// <summary>
        /// A parameter without SelectedModel means a new article: its model is built asynchronously
        /// from the Excel file and the Pl. Otherwise the given model is used directly, and the base
        /// setter runs UpdateData.
        /// </summary>
        public override void Prepare(ArticleParameter parameter)
        {
            if (parameter != null)
            {
                this.parameter = parameter;
                if (parameter.SelectedModel == null)
                {
                    NewArticle = true;
                    Pl pl = Resolve<IDatabaseService>().GetPlById(parameter.IDPl);
                    SetCreateModelTask(DataService.CreateLabelArticleModelFromExcelAsync(parameter.XlsPath, pl));
                    return;
                }
                this.Model = parameter.SelectedModel;
                NewArticle = false;
            }
        }

        /// <summary>
        /// ArticleListViewModel subscribes to this event to count selected articles, and IsSelected
        /// raises it only when the value changes.
        /// </summary>
        public event EventHandler<EventArgs<bool>> SelectionChanged;

        public override void UpdateData()
        {
            // Fields and Scanable are copied from the model so that bindings see the loaded or
            // replaced article.
            Fields = Model.Fields;
            Scanable = Model.Scanable;

            base.UpdateData();
        }

        public void OnScanArticle()
        {
            OnScanArticle(null);
        }

        /// <summary>
        /// A lookup runs only for a non-empty barcode, and the callback is invoked in every case,
        /// even when nothing was looked up.
        /// </summary>
        public async void OnScanArticle(Action callback)
        {
            if (barcode != "" && barcode != null)
            {
                await LoadArticleFromDb(false);
            }
            callback?.Invoke();
        }

        #region database methods

        private async Task LoadArticleFromDb(bool showNotFoundMessage)
        {
            ShowLoading("Lade Artikel");
            GenerateNewTaskResult<bool>();

            try
            {
                // -1 means no usable number, and the lookup below is skipped while it stays -1.
                decimal articleNumber = -1;
                if (barcode != null)
                {
                    try
                    {
                        // Conversion goes through Convert.ToDecimal after trimming. A value that
                        // fails to convert records an error and leaves -1, so no lookup happens.
                        articleNumber = Convert.ToDecimal(Barcode.Trim());
                    }
                    catch (Exception ex)
                    {
                        HideLoading();
                        taskResult.SetError(ErrorCode.OTHER_ERROR, ex, GetText("Dialog_ArticleNotValid"));
                    }

                }
                else
                {
                    HideLoading();
                }
                if (articleNumber != -1)
                {

                    Int32 pkId = Resolve<IDatabaseService>().GetIdPkByIdPl(parameter.IDPl);

                    // The lookup uses the Pk found for the list's IDPl. A non-null result replaces
                    // the whole model, and the Model setter refreshes Fields.
                    ArticleModel model = await DataService.CreateArticleModelFromEanAsync(Model, articleNumber, pkId);

                    if (model != null)
                    {
                        this.Model = model;
                        HideLoading();
                    }
                    else
                    {
                        // When no article is found, the typed number is kept in the "Nummer"
                        // field. The not-found error is shown only when the check button started
                        // the lookup, not a scan.
                        Model.Fields.FirstOrDefault(x => x.Model.TableField == "Nummer").Content = Barcode;
                        HideLoading();
                        if (showNotFoundMessage)
                            taskResult.SetError(ErrorCode.OTHER_ERROR, GetText("Dialog_ArticleNotFound"), "");
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoading();
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex, GetText("Error_ArticleLoading"));
            }
            TaskResultHandling();
        }

        /// <summary>
        /// Saving has four outcomes. It is refused when the expiry date is invalid, or when the
        /// first filled field is not the first field. A filled article is published to the list and
        /// the view closes. An all-blank article is refused if it already exists, while a new one
        /// is discarded on close.
        /// </summary>
        private async void OnSaveArticle()
        {
            bSaveArticle = false;
            GenerateNewTaskResult<bool>();

            if (fields != null && fields.Count > 0)
            {
                bool isEmtpy = true;
                // This holds the index of the first non-blank field and is read only when some
                // field is filled. For example, with contents "", "X" it becomes 1 and the save is
                // refused.
                int fieldNotEmpty = 1;

                for (int i = 0; i < fields.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(fields[i].Content))
                    {
                        isEmtpy = false;
                        fieldNotEmpty = i;
                        break;
                    }
                }

                // The expiry date is checked before the emptiness rules, and a failure ends the
                // save without closing.
                if (!ValidateDateOfExpiry())
                {
                    bSaveArticle = true;
                    return;
                }

                if (!isEmtpy)
                {
                    // Index 0 means the first field is filled, and only then is the article sent
                    // to the list.
                    if (fieldNotEmpty != 0)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, GetText("Dialog_ArticleInsertField"));
                        bSaveArticle = true;
                    }
                    else
                    {
                        //artikel über message an liste übergeben
                        if (newArticle)
                        {
                            //artikel neu hinzugefügt und liste benachrichtigen
                            FireMessage(new AddArticleMessage(this, this));
                        }
                        else
                        {
                            //artikel editiert und liste benachrichtigen
                            FireMessage(new UpdateArticleMessage(this, this, parameter.ListIndex));
                        }
                        // The message goes out before closing, so the list has already received
                        // the article through its subscription.
                        await Resolve<IMvxNavigationService>().Close(this);
                    }
                }
                else if (!newArticle)
                {
                    // An existing article whose fields are all blank cannot be saved, and
                    // bSaveArticle is set again.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, GetText("Dialog_ArticleInsertField"));
                    bSaveArticle = true;
                }
                else
                {
                    // A new article left completely blank is dropped by closing without any
                    // message.
                    await Resolve<IMvxNavigationService>().Close(this);
                }
            }
            else
            {
                // With no fields at all, the view just closes.
                await Resolve<IMvxNavigationService>().Close(this);
            }
            TaskResultHandling();
        }

        public override void SaveData()
        {
            OnSaveArticle();
        }

        /// <summary>
        /// Only fields in column 3 whose label contains "date of expiry", in any letter case, are
        /// checked. An empty value ends the check with success, so any later matching fields are
        /// not examined.
        /// </summary>
        private bool ValidateDateOfExpiry()
        {
            var articleField = fields.Where(item => item.Model.ColIndex == 3 && item.Model.Label.ToUpper().Contains("Date Of Expiry".ToUpper()));
            foreach (var statusModel in articleField)
            {
                if (statusModel.Content == null || statusModel.Content == "")
                    return true;

                DateTime result;
                var docCreateDate = new DateTime(2000, 1, 1);
                string[] formats = { "yyyy.MM.dd", "dd.MM.yyyy", "MM/dd/yyyy" };

                // Only the three exact formats with invariant culture are accepted. For example,
                // "31.12.2025" passes, while "2025-12-31" fails and shows the format error.
                if (!DateTime.TryParseExact(statusModel.Content, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, "Falsches Datumsformat!");
                    TaskResultHandling();
                    return false;
                }

                // The year must lie between 2000 and three years past the current year. For
                // example, a year three ahead passes and one four ahead shows the too-high alert.
                if (result.Year >= docCreateDate.Year && result.Year <= DateTime.Now.Year + 3)
                    continue;

                else
                {
                    UserDialogs.Instance.Alert(GetText("Error_DateOfExpiryTooHigh"));
                    TaskResultHandling();
                    return false;
                }

            }
            return true;
        }
        #endregion

        #region Events

        /// <summary>
        /// Back runs the same save as the save command, so a refused save keeps the view open.
        /// </summary>
        protected async override void OnBackPressed()
        {
            //auch auf zurück wird der aktuelle artikel gespeichert
            OnSaveArticle();
            base.OnBackPressed();
        }
        #endregion

        #region properties

        public string NavigationBarTitle => GetText("ArticleView_NavigationBarTitle");
        public string CheckArticleButtonText => GetText("ArticleView_CheckArticleButtonText");
        public string CameraPermissionMissingText => GetText("ArticleView_Error_Permission_Scanner");
        public string CameraPermissionRedirect => GetText("ArticleView_Error_Permission_Scanner_Redirect_IOs");
        public string CameraPermissionRedirectTitle => GetText("ArticleView_Error_Permission_Scanner_Redirect_IOs_Title");
        public string CancelButtonText => GetText("Button_Cancle");
        public string GotoSettingsButtonText => GetText("GotoSettingsButton");

        public bool IsSelected
        {
            get => selected;
            set
            {
                // The event fires only when a handler is attached. The field is updated and
                // PropertyChanged raised either way.
                if (selected != value)
                {
                    if (value != selected && SelectionChanged != null)
                    {
                        selected = value;
                        SelectionChanged(this, new EventArgs<bool>(selected));
                    }
                    selected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public bool Scanable
        {
            get => scanable;
            set
            {
                if (scanable != value)
                {
                    scanable = value;
                    RaisePropertyChanged(() => Scanable);
                }
            }
        }

        public bool NewArticle
        {
            get => newArticle;
            set
            {
                if (newArticle != value)
                {
                    newArticle = value;
                    RaisePropertyChanged(() => NewArticle);
                }
            }
        }

        public string Content
        {
            get
            {
                // This is rebuilt on every read from all field contents, each followed by a space.
                // For example, fields "A" and "B" give "A B ".
                content = "";
                if (Fields != null && Fields.Count > 0)
                {
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        ArticleFieldViewModel fieldViewModel = Fields[i];
                        content += fieldViewModel.Content + " ";
                    }
                }
                return content;
            }
            set
            {
                // The setter compares against the last built or set value and raises
                // PropertyChanged only on a change.
                if (content == null || !content.Equals(value))
                {
                    content = value;
                    RaisePropertyChanged(() => Content);
                }
            }
        }

        public List<ArticleFieldViewModel> Fields { get => fields; set { fields = value; RaisePropertyChanged(() => Fields); } }

        #endregion

        #region commands
        public ICommand ScanArticle
        {
            get
            {
                scanArticle = scanArticle ?? new MvxCommand(OnScanArticle);
                return scanArticle;
            }
        }

        public ICommand CheckArticleNumber
        {
            get
            {
                checkArticleNumber = checkArticleNumber ?? new MvxCommand(OnCheckArtickleNumber);
                return checkArticleNumber;
            }
        }

        private async void OnCheckArtickleNumber()
        {
            // The current "Nummer" field value becomes the barcode, and the lookup runs with the
            // not-found message enabled.
            var articleField = Fields.FirstOrDefault(x => x.Model.TableField == "Nummer");
            if (articleField != null)
            {
                Barcode = articleField.Content;
                await LoadArticleFromDb(true);
            }
        }

        public ICommand SaveArticle
        {
            get
            {
                saveArticle = saveArticle ?? new MvxCommand(OnSaveArticle);
                return saveArticle;
            }
        }

        public string Barcode
        {
            get
            {
                return barcode;
            }
            set
            {
                // A null current value always counts as a change, so the first assignment, even of
                // null, raises PropertyChanged.
                if (barcode == null || !barcode.Equals(value))
                {
                    barcode = value;
                    RaisePropertyChanged(() => Barcode);
                }
            }
        }
        #endregion
    }

    public class ArticleParameter
    {

        public ArticleParameter()
        {
        }

        /// <summary>
        /// ListIndex is used only for edits, to tell the list which entry to replace.
        /// </summary>
        public ArticleParameter(ArticleModel selectedModel, Int32 listIndex, Int32 idpl, string xlsPath)
        {
            this.ListIndex = listIndex;
            this.SelectedModel = selectedModel;
            this.IDPl = idpl;
            this.XlsPath = xlsPath;
        }

        /// <summary>
        /// The null model and ListIndex -1 mark a new article for Prepare.
        /// </summary>
        public ArticleParameter(Int32 idpl, string xlsPath) : this(null, -1, idpl, xlsPath)
        {
        }

        public ArticleModel SelectedModel { get; set; }
        public Int32 IDPl { get; set; }
        public string XlsPath { get; set; }
        public Int32 ListIndex { get; set; }


    };
}
