// Stand-in for Android.Views.Animations of Mono.Android. The device has no frames to show, so an animation is
// fast-forwarded: on the next UI turn it is applied at its end (interpolated time 1) and ends.
using System;
using Android.OS;

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        private bool cancelled;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public long Duration { get; set; }

        public bool HasEnded { get; private set; }

        public void Cancel()
        {
            this.cancelled = true;
        }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
        {
        }

        internal void Run(View view)
        {
            this.cancelled = this.HasEnded = false;
            DeviceHost.Post(() =>
            {
                if (!this.cancelled)
                {
                    this.ApplyTransformation(1f, new Transformation());
                    this.HasEnded = true;
                    this.AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
                }
            });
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
        }
    }
}
