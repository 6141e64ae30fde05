/*
 * Manages the PLAnhang pictures of one Pl entry. Prepare builds the model from the Pl id, and
 * UpdateData copies its pictures into the bound Pictures collection. The take and choose commands
 * feed captured bytes into SavePicture, which inserts the row and mirrors the first picture onto
 * the Pl's own Bild fields. Both saving and a confirmed delete end in UpdateChecklist, which
 * stamps the parent Pk as changed, sends a ChecklistChangedMessage and reloads the Pl's attachment
 * fields. The constructor fixes picture size and JPEG quality before any capture.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.PictureChooser;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace Tortenix.Core.ViewModels
{
    public class CameraViewModel : BaseTortenixViewModel<CameraModel, CameraViewModel.CameraParameter>
    {
        /// <summary>
        /// Backing list for Pictures; UpdateData replaces it, and saving and deleting change it in
        /// step with the database.
        /// </summary>
        private ObservableCollection<Tortenix.Core.Database.Tables.PLAnhang> pictures;

        private static readonly string pictureName = "Bild";


        #region Commands
        private bool GalleryVisible;

        private MvxCommand chosePicture;
        private MvxCommand takePicture;
        private MvxCommand<PLAnhang> deletePicture;
        private MvxCommand<PLAnhang> showPicture;

        #endregion
        #region Services
        /// <summary>
        /// Set by the constructor, resolved again by each capture command, and set to null once
        /// OnPicture has handled a camera picture.
        /// </summary>
        private IMvxPictureChooserTask pictureChooserTask;
        private Services.Interfaces.IDatabaseService DbManager;

        /// <summary>
        /// Stored by Prepare; SavePicture reads IdPl from it, so Prepare must run before any
        /// picture is saved.
        /// </summary>
        private CameraParameter parameter;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Both are fixed in the constructor and passed to TakePicture and ChoosePictureFromLibrary
        /// as quality percentage and maximum pixel size.
        /// </summary>
        private int iPercentQuality;
        private int iMaxPixelDimension;

        #endregion
        #region Properties

        public string NavigationBarTitle => GetText("CameraView_NavigationBarTitle");

        public string CameraPermissionMissingText => GetText("CameraView_Error_Permission");

        public string CameraPermissionRedirect => GetText("CameraView_Error_Permission_Redirect_IOs");

        public string CameraPermissionRedirectTitle => GetText("CameraView_Error_Permission_Redirect_Ios_Title");

        public string CancelButtonText => GetText("Button_Cancle"); 

        public string GotoSettingsButtonText => GetText("GotoSettingsButton");
      

        public ObservableCollection<PLAnhang> Pictures
        {
            get => pictures; set
            {
                pictures = value;
                RaisePropertyChanged(() => Pictures);
            }
        }

        #endregion
        #region ICommmands
        public ICommand ChosePicture
        {
            get
            {
                // Commands are created on first access and cached, so later reads return the same
                // instance.
                chosePicture = chosePicture ?? new MvxCommand(OnChosePicture);
                return chosePicture;
            }
        }

        public ICommand TakePicture
        {
            get
            {
                takePicture = takePicture ?? new MvxCommand(OnTakePicture);
                return takePicture;
            }
        }

        public ICommand DeletePicture
        {
            get
            {
                deletePicture = deletePicture ?? new MvxCommand<PLAnhang>(OnDeletePhoto);
                return deletePicture;
            }
        }

        public ICommand ShowPicture
        {
            get
            {
                showPicture = showPicture ?? new MvxCommand<PLAnhang>(OnShowPicture);
                return showPicture;
            }
        }
        #endregion

        public bool galleryVisible
        {
            get
            {

                var galeryObj =  DbManager.GetSyLizByProgramm("Tortenix 4");
                // Hides the gallery when the "Tortenix 4" licence's Firma1 matches the shown name in
                // any case; a missing licence keeps it visible.
                if (galeryObj != null && galeryObj.Firma1.ToUpper() == "NORDMARKT") {
                    return false;
                }
                else { return true; }
                
                            }
        }


        /// <summary>
        /// Derives capture settings: the defaults are 70 percent quality and 2 cm. When
        /// BilderKomprimieren is 1, the stored values replace them, with quality under 30 reset to
        /// 70 and size under 2 raised to 2.
        /// </summary>
        public CameraViewModel(IMvxNavigationService navigationService, IMvxPictureChooserTask pictureChooserTask)
        {
            _navigationService = navigationService;
            this.pictureChooserTask = pictureChooserTask;
            DbManager = Mvx.IoCProvider.Resolve<Services.Interfaces.IDatabaseService>();
            int iBilderGroesseInCm = 2;
            iPercentQuality = 70;
            if (DbManager.GetOptionenWebPos("BilderKomprimieren", 3)?.WertInt == 1)
            {
                // A missing option yields 0 here, which the checks below turn back into the
                // defaults.
                iPercentQuality = DbManager.GetOptionenWebPos("BilderQualitaetJPG", 3)?.WertInt ?? 0;
                iBilderGroesseInCm = DbManager.GetOptionenWebPos("BilderGroesseInCm", 3)?.WertInt ?? 0;

                iPercentQuality = iPercentQuality < 30 ? 70 : iPercentQuality;
                iBilderGroesseInCm = iBilderGroesseInCm < 2 ? 2 : iBilderGroesseInCm;
            }

            double ppi = 600; //dpi
            double cmIninches = 2.54;
            // Converts centimetres to pixels at 600 per inch; for 2 cm, 2 / 2.54 * 600 = 472.44,
            // which Convert.ToInt32 rounds to 472; for 5 cm it gives 1181.
            var pixeldiment = ((double)iBilderGroesseInCm / cmIninches) * ppi;
            iMaxPixelDimension = Convert.ToInt32(pixeldiment);
        }

        public CameraViewModel(IMvxNavigationService navigationService) 
            : this(navigationService, Mvx.IoCProvider.Resolve<IMvxPictureChooserTask>())
        { 
        }

        public override void Prepare(CameraParameter parameter)
        {
            this.parameter = parameter;
            Model = DataService.CreateCameraModel(parameter.IdPl);
        }

        public override void UpdateData()
        {
            // A new collection is assigned so the setter raises a change for the whole list; the
            // items are then copied one by one from the model.
            Pictures = new ObservableCollection<PLAnhang>();
            foreach (PLAnhang item in Model.Pictures)
            {
                Pictures.Add(item);
            }
            base.UpdateData();
        }


        /// <summary>
        /// Persists a new picture for the current Pl, keeps the Pl's own picture flag in step, and
        /// refreshes the parent Pk through UpdateChecklist.
        /// </summary>
        private void SavePicture(byte[] data)
        {
            var dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // The file name carries a timestamp down to ten-thousandths of a second, so two
            // pictures saved within the same second still get different names.
            PLAnhang bild = new PLAnhang
            {
                IDPL = parameter.IdPl,
                DateiName = $"{pictureName}_{DateTime.Now.ToString("yyyyMMddHHmmssffff")}.jpg",
                Anhang = data
            };
            dbManager.InsertEntry(bild, typeof(PLAnhang));
            Pictures.Add(bild);

            // For old checklist PL support for images
            if (Pictures.Count == 1)
            {
                // Pictures.Count is 1 only when this was the first picture, which alone is copied
                // onto the Pl itself; later ones just keep BildVorhanden set.
                Model.SelectedPl.Bild = Pictures[0].Anhang;
                Model.SelectedPl.BildName = Pictures[0].DateiName;
                Model.SelectedPl.BildVorhanden = true;

                dbManager.UpdateEntry(Model.SelectedPl);
            }
            else if (Pictures.Count > 1)
            {
                Model.SelectedPl.BildVorhanden = true;
                dbManager.UpdateEntry(Model.SelectedPl);
            }

            UpdateChecklist();
        }

        /// <summary>
        /// Handles a camera picture: clears the CameraOpened flag, gets the bytes, saves them and
        /// also hands them to IEnsureSavedInGalery.
        /// </summary>
        private void OnPicture(Stream pictureStream)
        {
            Tortenix.Core.Utils.Settings.AppSettings.CameraOpened = false;
            MemoryStream ms = new MemoryStream();
            // A MemoryStream is used as is, since ToArray returns its whole content whatever its
            // position; any other stream is copied from its current position.
            if (pictureStream is MemoryStream)
            {
                ms = (MemoryStream)pictureStream;
            }
            else
            {
                pictureStream.CopyTo(ms);
            }
            var data = ms.ToArray();
            SavePicture(data);
            Mvx.IoCProvider.Resolve<IEnsureSavedInGalery>().EnsureSaved(data);
            pictureChooserTask = null;
        }

        private void OnShowPicture(PLAnhang item)
        {
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<CameraDetailViewModel, CameraDetailViewModel.CameraDetailParameter>(new CameraDetailViewModel.CameraDetailParameter { IdPlAnhang = item.id });
        }

        private async void OnDeletePhoto(PLAnhang item)
        {
            // Deleting needs confirmation; when the user cancels, nothing is changed.
            bool result = await UserDialogs.Instance.ConfirmAsync(GetText("CameraView_Delete"));
            var dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            if (result)
            {
                // The row is deleted before the item leaves the collection, so the count check
                // below sees only the remaining pictures.
                dbManager.DeletePlAnhnagById(item.id);
                Pictures.Remove(item);
            }
            else
            {
                return;
            }

            // If no reference remove, remove also single PL picture
            if (Pictures.Count == 0)
            {
                // With no pictures left, the Pl's own picture is cleared and flagged absent.
                Model.SelectedPl.Bild = null;
                Model.SelectedPl.BildVorhanden = false;
                Model.SelectedPl.BildName = "";

                dbManager.UpdateEntry(Model.SelectedPl);
            }

            // Reached only after a confirmed delete, because a cancel returns above.
            UpdateChecklist();
        }

        /// <summary>
        /// CameraOpened is set before the camera starts and reset by OnPicture or the cancel
        /// callback; a failure to start is recorded in taskResult and handled at once.
        /// </summary>
        private void OnTakePicture()
        {
            try
            {
                pictureChooserTask = Mvx.IoCProvider.Resolve<IMvxPictureChooserTask>();
                Tortenix.Core.Utils.Settings.AppSettings.CameraOpened = true;
                ShowViewModelCalled = true;

                pictureChooserTask.TakePicture(iMaxPixelDimension, iPercentQuality, OnPicture, () => {
                    Tortenix.Core.Utils.Settings.AppSettings.CameraOpened = false;
                });
            }
            catch (Exception ex)
            {
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                TaskResultHandling();
            }
        }

        /// <summary>
        /// Library picks copy the stream and save it directly, without the gallery step or the
        /// CameraOpened flag; cancelling does nothing.
        /// </summary>
        private void OnChosePicture()
        {
            try
            {
                pictureChooserTask = Mvx.IoCProvider.Resolve<IMvxPictureChooserTask>();
                pictureChooserTask.ChoosePictureFromLibrary(iMaxPixelDimension, iPercentQuality, stream =>
                {
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var data = ms.ToArray();
                    SavePicture(data);
                }, () =>
                {
                });
            }
            catch (Exception ex)
            {
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                TaskResultHandling();
            }
        }

        /// <summary>
        /// Marks the parent Pk as changed by the current user, stamps the check date and time when
        /// that option is automatic, notifies listeners, and reloads the Pl's attachment fields
        /// before saving both.
        /// </summary>
        private void UpdateChecklist()
        {
            var dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            Services.Interfaces.ISessionService sessionService = Mvx.IoCProvider.Resolve<Services.Interfaces.ISessionService>();

            Pk currentPk = dbManager.GetPkById(Model.SelectedPl.IDPk);

            currentPk.AeNam = sessionService.CurrentLocalUser.Name;
            currentPk.AeDat = DateTime.Now.ToUtc();
            // Only a not-edited Pk moves to edited, and only AufServerAktuell 1 moves to 2; other
            // values are kept.
            if (currentPk.Status == Constants.ChecklistStatusNotEdited)
                currentPk.Status = Constants.ChecklistStatusEdited;
            if (currentPk.AufServerAktuell == 1)
                currentPk.AufServerAktuell = 2;
            dbManager.UpdatePkStateAndAe(currentPk);
            if (DataService.GetQuestionOptionenById(currentPk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
            {
                // A Pruefuhrzeit still equal to the converted base date counts as unset; then
                // today's date is stored and the time is put on that base date with the current
                // hour, minute and second.
                if (currentPk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                {
                    currentPk.Pruefdatum = DateTime.Now.Date.ToUtc();
                    currentPk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                }
            }


            FireMessage(new Services.Messages.ChecklistChangedMessage(this, currentPk.ID));

            // The stored Pl supplies the picture and attachment fields, overwriting the model's
            // copies; Prioritaet is reset to 0 before the Pk questions and the Pl are saved.
            Pl pl = dbManager.GetSimplePlById(Model.SelectedPl.ID);

            Model.SelectedPl.BildVorhanden = pl.BildVorhanden;
            Model.SelectedPl.BildName = pl.BildName;
            Model.SelectedPl.Anhang = pl.Anhang;
            Model.SelectedPl.AnhangName = pl.AnhangName;
            Model.SelectedPl.Prioritaet = 0;

            dbManager.UpdatePkQuestions(currentPk);
            dbManager.UpdateEntry(Model.SelectedPl);
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        public class CameraParameter
        {
            public int IdPl { get; set; }
        }
    }
}
