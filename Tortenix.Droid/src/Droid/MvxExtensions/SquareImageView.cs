/*
 * Image view whose measured height always matches its measured width, so it draws as a square at
 * whatever width the layout gives it.
 */
using System;

using Android.Runtime;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Tortenix.Droid.MvxExtensions
{
    public class SquareImageView : ImageView
    {
        public SquareImageView(Context context, IAttributeSet attrs)
        : base(context, attrs)
        {}

        public SquareImageView(Context context) : base(context)
        {}


        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java instance.
        /// </summary>
        protected SquareImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // The base pass settles the width first, and that width is reused as the height; for
            // example, 320 wide gives 320x320 whatever height spec was passed in.
            SetMeasuredDimension(MeasuredWidth, MeasuredWidth);
        }
    }
}
