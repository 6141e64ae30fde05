/*
 * Android implementation of the gallery-save service interface; EnsureSaved accepts the image
 * bytes and returns without acting on them.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Java.IO;

namespace Tortenix.Droid.Services
{
    /// <summary>
    /// Has no access modifier, so it is internal to this assembly.
    /// </summary>
    class EnsureSavedServiceAndroid : IEnsureSavedInGalery
    {
        public void EnsureSaved(byte[] image)
        {
        }

    }
}
