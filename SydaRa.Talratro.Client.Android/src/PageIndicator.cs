/*
 * Draws one dot per page of a Pager, each in a square 12dp cell laid out left to right, and paints
 * the current page's dot in a different colour. setPager moves a single listener from the old
 * pager to the new one. That listener calls update, which only redraws, when the page changes, and
 * updatePageCount, which remeasures and redraws, when the number of pages changes. Without a pager
 * the view measures one cell, and dots are drawn only when there is more than one page.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using System;
using Android.Util;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Indicator.
    /// </summary>
    public class PageIndicator : View
    {
        /// <summary>
        /// Null until setPager is called, or after it is called with null.
        /// </summary>
        private Pager pager;
        private Paint unselectedDotPaint;
        private Paint selectedDotPaint;
        private int ascent;
        private int cellSize;

        /// <summary>
        /// A single instance per indicator; the same object is added and removed, so removal from
        /// the old pager matches the earlier add.
        /// </summary>
        private OnPageChangeListener scrollListener;

        public PageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            scrollListener = new MyPageListner(this);
            initPaints();
        }

        public PageIndicator(Context context) : base(context)
        {
            scrollListener = new MyPageListner(this);
            initPaints();
        }


        /// <summary>
        /// Unselected dots are white and the selected dot is RGB 247,231,10; cellSize turns 12dp
        /// into pixels, for example 24 px at a density of 2.0.
        /// </summary>
        private void initPaints()
        {
            this.unselectedDotPaint = new Paint();
            this.unselectedDotPaint.Color = Color.White;
            this.selectedDotPaint = new Paint();
            this.selectedDotPaint.Color = new Color(247, 231, 10);

            this.cellSize = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, this.Resources.DisplayMetrics);
        }
        

        /// <summary>
        /// Detaches from the previous pager first so that it stops calling this indicator; passing
        /// null only detaches.
        /// </summary>
        public void setPager(Pager pager)
        {
            if (this.pager != null)
            {
                this.pager.removeOnPageChangeListener(scrollListener);
            }
            this.pager = pager;
            if (this.pager != null)
            {
                pager.addOnPageChangeListener(this.scrollListener);
            }
        }

        public void update()
        {
            this.Invalidate();
        }


        /// <summary>
        /// Width depends on the page count, so a new count needs a layout pass as well as a redraw.
        /// </summary>
        public void updatePageCount()
        {
            this.RequestLayout();
            this.Invalidate();
        }

        /// <summary>
        /// Falls back to 1 without a pager, so the view measures one cell and OnDraw draws nothing.
        /// </summary>
        private int getNumPages()
        {
            if (pager != null)
            {
                return pager.getPageCount();
            }
            return 1;
        }

        private int getActivePage()
        {
            if (pager != null)
            {
                return pager.getCurrentPage();
            }
            return 0;
        }

        public Pager Pager { get { return pager; } }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            this.SetMeasuredDimension(measureWidth(widthMeasureSpec),
                    measureHeight(heightMeasureSpec));

        }

        /// <summary>
        /// An exact spec is used as given; otherwise the width is pages × cellSize, capped under
        /// AtMost. For example, 5 pages of 24 px give 120 px, limited to 100 under AtMost 100.
        /// </summary>
        private int measureWidth(int measureSpec)
        {
            int result = 0;
            var specMode = MeasureSpec.GetMode(measureSpec);
            var specSize = MeasureSpec.GetSize(measureSpec);

            if (specMode == MeasureSpecMode.Exactly)
            {
                result = specSize;
            }
            else
            {
                result = getNumPages() * this.cellSize;
                if (specMode == MeasureSpecMode.AtMost)
                {
                    result = Math.Min(result, specSize);
                }
            }

            return result;
        }

        /// <summary>
        /// One cell tall unless an exact height is given or AtMost gives less.
        /// </summary>
        private int measureHeight(int measureSpec)
        {
            int result = 0;
            var specMode = MeasureSpec.GetMode(measureSpec);
            var specSize = MeasureSpec.GetSize(measureSpec);


            if (specMode == MeasureSpecMode.Exactly)
            {
                result = specSize;
            }
            else
            {
                result = this.cellSize;
                if (specMode == MeasureSpecMode.AtMost)
                {
                    result = Math.Min(result, specSize);
                }
            }
            return result;
        }

        /// <summary>
        /// radius is used as the dot's full width and height, centred in its cell. At a density of
        /// 2.0, cellSize is 24 and radius 12, so halfBorder is 6 and dot i spans x from 24i+6 to
        /// 24i+18 and y from 6 to 18.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            int numPages = getNumPages();

            if (numPages > 1)
            {
                int activePage = getActivePage();

                int x = 0;
                for (int i = 0; i < numPages; i++)
                {
                    int radius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 6, this.Resources.DisplayMetrics);
                    int halfBorder = (this.cellSize - radius) / 2;

                    RectF dotRectF = new RectF(
                            x + halfBorder,
                            halfBorder,
                            x + halfBorder + radius,
                            halfBorder + radius
                    );

                    if (i == activePage)
                    {
                        canvas.DrawOval(dotRectF, this.selectedDotPaint);
                    }
                    else
                    {
                        canvas.DrawOval(dotRectF, this.unselectedDotPaint);
                    }
                    x += this.cellSize;
                }
            }
        }

        /// <summary>
        /// Forwards the pager's callbacks to the owning indicator.
        /// </summary>
        internal class MyPageListner : OnPageChangeListener
        {
            private PageIndicator parent;

            public MyPageListner(PageIndicator parent)
            {
                this.parent = parent;
            }

            public void onPageChange(Pager scroller)
            {
                this.parent.update();
            }

            public void onPageCountChange(Pager scroller)
            {
                this.parent.updatePageCount();
            }
        }
    }
}
