/*
 * Declares callbacks that receive the Pager when its current page or its page count changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Views;

using Java.Lang;

namespace SydaRa.Talratro.Client.Android
{
	public interface OnPageChangeListener
	{
		void onPageChange(Pager scroller);
		void onPageCountChange(Pager scroller);
	}
}
