/*
 * Makes a label and content pair passable between Android components as a Parcelable.
 * WriteToParcel writes Label and then Content as two strings, and ArticleCreator, exposed to Java
 * as the static CREATOR field, reads them back in that same order to rebuild an ArticleField. The
 * write and read order must stay matched, or the two values come back swapped.
 */
using System;
using Tortenix.Droid.Utils;
using Android.OS;
using Java.Interop;
using Java.Lang;
using Android.Runtime;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.ApplicationObjects;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Droid
{
    public class TimeZoneService
    {
        public TimeZoneService()
        {
        }
    }
}

namespace Tortenix.Droid.Parcelabel
{
    public class ArticleField : Java.Lang.Object, IParcelable
    {

        /// <summary>
        /// Android looks up a Parcelable's creator through a static field named CREATOR, and
        /// ExportField makes this method's return value that field.
        /// </summary>
        [ExportField("CREATOR")]
        static ArticleCreator InititalizeCreator()
        {
            return new ArticleCreator();
        }
        public string Label { get; set; }
        public string Content { get; set; }

        public ArticleField()
        {

        }
        public ArticleField(string label, string content)
        {
            Label = label;
            Content = content;
        }
        public int DescribeContents()
        {
            return 0;
        }
        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteString(Label);
            dest.WriteString(Content);
        }

    }
    public class ArticleCreator : Java.Lang.Object, IParcelableCreator
    {
        /// <summary>
        /// The strings are read in the order WriteToParcel wrote them, and a null written there
        /// comes back as null.
        /// </summary>
        Java.Lang.Object IParcelableCreator.CreateFromParcel(Parcel source)
        {
            return new ArticleField()
            {
                Label = source.ReadString(),
                Content = source.ReadString()
            };
        }


        Java.Lang.Object[] IParcelableCreator.NewArray(int size)
        {
            return new Java.Lang.Object[size];
        }


    }
}
