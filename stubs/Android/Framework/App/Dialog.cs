// Stand-in for Android.App.Dialog and AlertDialog (+Builder): shown windows are kept by DeviceHost, the device prints
// them in a dump and taps their buttons (`tap dialog:positive`, `tap dialog:negative`).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        private bool cancelable = true;

        public Dialog(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; private set; }

        public bool IsShowing { get; private set; }

        public View ContentView { get; private set; }

        public void SetCancelable(bool flag)
        {
            this.cancelable = flag;
        }

        public void SetContentView(int layoutResId)
        {
            this.ContentView = LayoutInflater.From(this.Context).Inflate(layoutResId, null);
        }

        public View FindViewById(int id)
        {
            return this.ContentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return this.ContentView?.FindViewById<T>(id);
        }

        public void Show()
        {
            if (!this.IsShowing)
            {
                this.IsShowing = true;
                DeviceHost.ShowDialog(this);
                DeviceHost.Print("dialog shown: " + this.GetType().Name);
            }
        }

        public void Dismiss()
        {
            if (this.IsShowing)
            {
                this.IsShowing = false;
                DeviceHost.DismissDialog(this);
            }
        }

        /// <summary>The back key: a cancelable dialog goes away.</summary>
        public void OnBackPressed()
        {
            if (this.cancelable)
            {
                // Only dismisses. Android's Dialog cancels here instead, which also fires its
                // cancel listener before dismissing.
                this.Dismiss();
            }
        }

        /// <summary>Lines the device prints for this window (besides its content view tree).</summary>
        public virtual IEnumerable<string> DumpLines()
        {
            yield return this.GetType().Name;
        }

        /// <summary>Taps a dialog button by its device name (positive, negative); false when there is none.</summary>
        public virtual bool TapButton(string which)
        {
            return false;
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly List<KeyValuePair<string, Button>> buttons = new List<KeyValuePair<string, Button>>();
        private string message;

        private AlertDialog(Context context)
            : base(context)
        {
        }

        public override IEnumerable<string> DumpLines()
        {
            yield return "AlertDialog" + (this.message != null ? " message=\"" + this.message + "\"" : string.Empty);
            foreach (var button in this.buttons)
            {
                yield return "  Button id=dialog:" + button.Key + " text=\"" + button.Value.Text + "\"";
            }
        }

        public override bool TapButton(string which)
        {
            foreach (var button in this.buttons)
            {
                if (button.Key == which)
                {
                    this.Dismiss();
                    button.Value.Handler?.Invoke(this, new DialogClickEventArgs(button.Value.Which));
                    return true;
                }
            }

            return false;
        }

        private sealed class Button
        {
            public string Text;
            public int Which;
            public EventHandler<DialogClickEventArgs> Handler;
        }

        public class Builder
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                this.dialog = new AlertDialog(context);
            }

            public Builder SetMessage(string message)
            {
                this.dialog.message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                this.dialog.SetCancelable(cancelable);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this.AddButton("positive", -1, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this.AddButton("negative", -2, text, handler);
            }

            public AlertDialog Create()
            {
                // Returns the same dialog on every call, and builder calls made after Create still
                // change it. Android's Builder makes a new AlertDialog each time Create is called.
                return this.dialog;
            }

            private Builder AddButton(string name, int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                // A second SetPositiveButton or SetNegativeButton adds another entry rather than
                // replacing the first, and TapButton then acts on the first. Android keeps one
                // button per kind, the last one set.
                this.dialog.buttons.Add(new KeyValuePair<string, Button>(name, new Button { Text = text, Which = which, Handler = handler }));
                return this;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            this.Which = which;
        }

        public int Which { get; private set; }
    }
}
