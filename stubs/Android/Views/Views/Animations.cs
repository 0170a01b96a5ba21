// Stand-in for Android.Views.Animations of Mono.Android. The device has no frames to show, so an animation is
// fast-forwarded: on the next UI turn it starts, is applied at its end (interpolated time 1) and ends.
using System;
using Android.Content;
using Android.OS;

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }

    public interface IInterpolator
    {
        float GetInterpolation(float input);
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input)
        {
            return input;
        }
    }

    public class AccelerateInterpolator : LinearInterpolator
    {
    }

    public class DecelerateInterpolator : LinearInterpolator
    {
    }

    public class AccelerateDecelerateInterpolator : LinearInterpolator
    {
    }

    public class Transformation : Java.Lang.Object
    {
        public float Alpha { get; set; } = 1f;
    }

    public abstract class Animation : Java.Lang.Object
    {
        private IAnimationListener listener;
        private bool cancelled;

        protected Animation()
        {
        }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);

            void OnAnimationRepeat(Animation animation);

            void OnAnimationStart(Animation animation);
        }

        public long Duration { get; set; }

        public long StartOffset { get; set; }

        public bool FillAfter { get; set; }

        public bool FillBefore { get; set; } = true;

        public int RepeatCount { get; set; }

        public IInterpolator Interpolator { get; set; }

        public bool HasStarted { get; private set; }

        public bool HasEnded { get; private set; }

        public void SetAnimationListener(IAnimationListener listener)
        {
            this.listener = listener;
        }

        public void SetInterpolator(IInterpolator interpolator)
        {
            this.Interpolator = interpolator;
        }

        public void SetInterpolator(Context context, int resId)
        {
        }

        public void Cancel()
        {
            this.cancelled = true;
        }

        public void Reset()
        {
            this.cancelled = this.HasStarted = this.HasEnded = false;
        }

        public virtual void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
        }

        public virtual bool WillChangeBounds()
        {
            return false;
        }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
        {
        }

        internal void ApplyAt(float interpolatedTime, Transformation t)
        {
            this.ApplyTransformation(interpolatedTime, t);
        }

        internal void Run(View view)
        {
            this.Reset();
            DeviceHost.Post(() =>
            {
                if (this.cancelled)
                {
                    return;
                }

                var parent = view.Parent as View;
                this.Initialize(view.Width, view.Height, parent?.Width ?? 0, parent?.Height ?? 0);
                this.HasStarted = true;
                this.listener?.OnAnimationStart(this);
                this.AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                this.ApplyTransformation(1f, new Transformation());
                this.HasEnded = true;
                this.listener?.OnAnimationEnd(this);
                this.AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
                if (view.Animation == this)
                {
                    view.ClearAnimation();
                }
            });
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                this.Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                this.Animation = animation;
            }

            public Animation Animation { get; }
        }
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
            this.ToX = toXDelta;
            this.ToY = toYDelta;
        }

        public TranslateAnimation(Dimension fromXType, float fromXValue, Dimension toXType, float toXValue, Dimension fromYType, float fromYValue, Dimension toYType, float toYValue)
        {
            this.ToX = toXValue;
            this.ToY = toYValue;
        }

        internal float ToX { get; }

        internal float ToY { get; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            this.ToAlpha = toAlpha;
        }

        internal float ToAlpha { get; }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            t.Alpha = this.ToAlpha;
        }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }

        public ScaleAnimation(float fromX, float toX, float fromY, float toY, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
        }
    }

    public class AnimationSet : Animation
    {
        private readonly System.Collections.Generic.List<Animation> animations = new System.Collections.Generic.List<Animation>();

        public AnimationSet(bool shareInterpolator)
        {
        }

        public void AddAnimation(Animation a)
        {
            this.animations.Add(a);
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            foreach (var a in this.animations)
            {
                a.ApplyAt(interpolatedTime, t);
            }
        }
    }

    public static class AnimationUtils
    {
        /// <summary>Animation resources only time things on a phone; here any of them is an empty animation.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            return new AlphaAnimation(1f, 1f);
        }

        public static long CurrentAnimationTimeMillis()
        {
            return Java.Lang.JavaSystem.CurrentTimeMillis();
        }
    }
}
