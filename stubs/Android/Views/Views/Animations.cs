// Stand-in for Android.Views.Animations of Mono.Android: an app file imports the namespace but uses none of its
// types, and the device shows no frames.
namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
    }
}
