/*
 * Signature capture screen. Once the view model is set, it inflates a signature pad and labels it
 * from the view model. If the model already holds a signature image, it shows that image as the
 * pad's background and disables drawing. Each completed stroke exports the pad as PNG, writes the
 * bytes to the model's attachment and both Blob properties, and then runs SaveSignature. The clear
 * button empties the pad and the same fields, then saves. Destroying the activity calls the view
 * model's OnClose.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.Models;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Converter;
using Tortenix.Droid.Services;
using System;
using System.IO;
using Xamarin.Controls;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views.Activities
{
    [Activity]
    public class SignatureView : BaseToolbarActivity<SignatureViewModel, SignatureParameter>
    {
        private SignaturePadView signatureView;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.SignatureView);

            base.OnViewModelSet();

            signatureView = FindViewById<SignaturePadView>(Resource.Id.signature_pad);
            var buttonClearSignature = FindViewById<ImageButton>(Resource.Id.signature_clear_button);
            signatureView.CaptionText = ViewModel.CaptionText;
            signatureView.ClearLabelText = ViewModel.ClearLabelText;

            // A stored attachment means a signature already exists, so the pad stays locked until
            // the clear button enables it again.
            if (ViewModel.Model.pkZusatzfeld.Anhang != null)
            {
                signatureView.Enabled = false;

                var converter = new ResizeImageByteArrayConverter();
                // The converter turns the stored bytes into a bitmap scaled with the arguments 450
                // and 700, which then becomes the pad's background.
                var bmp = converter.Convert(ViewModel.Model.pkZusatzfeld.Anhang, 450, 700);
                var drawable = new BitmapDrawable(bmp);
                signatureView.Background = drawable;
            }
            signatureView.StrokeCompleted += SignatureView_StrokeCompleted;
            buttonClearSignature.Click += (object sender, EventArgs args) =>
            {
                signatureView.Enabled = true;
                signatureView.Background = null;
                signatureView.Clear();
                ViewModel.Model.pkZusatzfeld.Anhang = null;
                ViewModel.Blob = null;
                ViewModel.Model.Blob = null;
                // Runs after all fields are nulled, so the save sees the cleared state.
                ViewModel.SaveSignature.Execute();
            }; ;

        }

        private void SignatureView_StrokeCompleted(object sender, EventArgs e)
        {
            saveImage();
        }

        /// <summary>
        /// async void runs fire-and-forget from the stroke event, so exceptions are not returned to
        /// the event raiser.
        /// </summary>
        private async void saveImage()
        {
            using (var image = await signatureView.GetImageStreamAsync(SignatureImageFormat.Png, false, true))
            {
                var memoryStream = new MemoryStream();
                // A null stream means the pad produced no image; the attachment is cleared and
                // saved instead.
                if (image == null)
                {
                    ViewModel.Model.pkZusatzfeld.Anhang = null;
                    ViewModel.SaveSignature.Execute();
                    return;
                }

                image.CopyTo(memoryStream);
                // ToArray is called three times, so each property receives its own copy of the PNG
                // bytes.
                ViewModel.Model.pkZusatzfeld.Anhang = memoryStream.ToArray();
                ViewModel.Blob = memoryStream.ToArray();
                ViewModel.Model.Blob = memoryStream.ToArray();
                ViewModel.SaveSignature.Execute();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Settings, menu);
            base.OnCreateOptionsMenu(menu);
            // Returns true so the menu is shown whatever the base call returns.
            return true;
        }

        protected override void OnDestroy()
        {
            // Notifies the view model before base teardown runs.
            ViewModel.OnClose();
            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar_signature);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<SignatureView, SignatureViewModel>();

                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);

                set.Apply();

                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }
    }
}
