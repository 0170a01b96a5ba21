// Stand-in for Android.App.Dialog, AlertDialog (+Builder) and ProgressDialog: shown windows are kept by DeviceHost,
// the device prints them in a dump and taps their buttons (`tap dialog:positive`, `dialog:negative`, `dialog:neutral`,
// `dialog:item N`).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private View contentView;

        public Dialog(Context context)
        {
            this.Context = context;
        }

        public Dialog(Context context, int theme)
            : this(context)
        {
        }

        public event EventHandler CancelEvent;

        public event EventHandler DismissEvent;

        public event EventHandler ShowEvent;

        public Context Context { get; private set; }

        public bool IsShowing { get; private set; }

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public View ContentView { get { return this.contentView; } }

        public virtual void SetTitle(string title)
        {
            this.Title = title;
        }

        public void SetTitle(int resId)
        {
            this.SetTitle(this.Context.GetString(resId));
        }

        public void SetCancelable(bool flag)
        {
            this.Cancelable = flag;
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetContentView(int layoutResId)
        {
            this.SetContentView(LayoutInflater.From(this.Context).Inflate(layoutResId, null));
        }

        public virtual void SetContentView(View view)
        {
            this.contentView = view;
        }

        public View FindViewById(int id)
        {
            return this.contentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return this.contentView?.FindViewById<T>(id);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        private bool created;

        public virtual void Show()
        {
            if (!this.created)
            {
                this.created = true;
                this.OnCreate(null);
            }

            if (!this.IsShowing)
            {
                this.IsShowing = true;
                this.OnStart();
                DeviceHost.ShowDialog(this);
                DeviceHost.Print("dialog shown: " + this.GetType().Name + (this.Title != null ? " title=\"" + this.Title + "\"" : string.Empty));
                this.ShowEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Hide()
        {
            this.Dismiss();
        }

        public virtual void Dismiss()
        {
            if (this.IsShowing)
            {
                this.IsShowing = false;
                DeviceHost.DismissDialog(this);
                this.OnStop();
                this.DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            if (this.IsShowing)
            {
                this.CancelEvent?.Invoke(this, EventArgs.Empty);
                this.Dismiss();
            }
        }

        public virtual void OnBackPressed()
        {
            if (this.Cancelable)
            {
                this.Cancel();
            }
        }

        /// <summary>Lines the device prints for this window (besides its content view tree).</summary>
        public virtual IEnumerable<string> DumpLines()
        {
            yield return this.GetType().Name + (this.Title != null ? " title=\"" + this.Title + "\"" : string.Empty);
        }

        /// <summary>Taps a dialog button by its device name (positive, negative, neutral, item N); false when none.</summary>
        public virtual bool TapButton(string which, int index)
        {
            return false;
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemClick;

        protected AlertDialog(Context context)
            : base(context)
        {
        }

        public string Message { get; private set; }

        public void SetMessage(string message)
        {
            this.Message = message;
        }

        public void SetButton(DialogButtonType type, string text, EventHandler<DialogClickEventArgs> handler)
        {
            this.Buttons[type] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public void SetView(View view)
        {
            this.SetContentView(view);
        }

        public override IEnumerable<string> DumpLines()
        {
            yield return "AlertDialog" + (this.Title != null ? " title=\"" + this.Title + "\"" : string.Empty)
                + (this.Message != null ? " message=\"" + this.Message + "\"" : string.Empty);
            if (this.Items != null)
            {
                for (var i = 0; i < this.Items.Length; i++)
                {
                    yield return "  item dialog:item " + i + " text=\"" + this.Items[i] + "\"";
                }
            }

            foreach (var button in this.Buttons)
            {
                yield return "  Button id=dialog:" + button.Key.ToString().ToLowerInvariant() + " text=\"" + button.Value.Key + "\"";
            }
        }

        public override bool TapButton(string which, int index)
        {
            if (which == "item")
            {
                if (this.Items == null || index < 0 || index >= this.Items.Length)
                {
                    return false;
                }

                this.Dismiss();
                this.ItemClick?.Invoke(this, new DialogClickEventArgs(index));
                return true;
            }

            foreach (var button in this.Buttons)
            {
                if (string.Equals(button.Key.ToString(), which, StringComparison.OrdinalIgnoreCase))
                {
                    this.Dismiss();
                    button.Value.Value?.Invoke(this, new DialogClickEventArgs((int)button.Key));
                    return true;
                }
            }

            return false;
        }

        public class Builder
        {
            private readonly Context context;
            private readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder(Context context, int theme)
                : this(context)
            {
            }

            public Context Context { get { return this.context; } }

            private Builder Step(Action<AlertDialog> step)
            {
                this.steps.Add(step);
                return this;
            }

            public Builder SetTitle(string title) { return this.Step(d => d.SetTitle(title)); }

            public Builder SetTitle(int resId) { return this.SetTitle(this.context.GetString(resId)); }

            public Builder SetMessage(string message) { return this.Step(d => d.SetMessage(message)); }

            public Builder SetMessage(int resId) { return this.SetMessage(this.context.GetString(resId)); }

            public Builder SetIcon(int resId) { return this; }

            public Builder SetCancelable(bool cancelable) { return this.Step(d => d.SetCancelable(cancelable)); }

            public Builder SetView(View view) { return this.Step(d => d.SetView(view)); }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return this.Step(d => d.SetButton(DialogButtonType.Positive, text, handler)); }

            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> handler) { return this.SetPositiveButton(this.context.GetString(resId), handler); }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return this.Step(d => d.SetButton(DialogButtonType.Negative, text, handler)); }

            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> handler) { return this.SetNegativeButton(this.context.GetString(resId), handler); }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return this.Step(d => d.SetButton(DialogButtonType.Neutral, text, handler)); }

            public Builder SetNeutralButton(int resId, EventHandler<DialogClickEventArgs> handler) { return this.SetNeutralButton(this.context.GetString(resId), handler); }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                return this.Step(d => { d.Items = items; d.ItemClick = handler; });
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(this.context);
                foreach (var step in this.steps)
                {
                    step(dialog);
                }

                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = this.Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
            : base(context)
        {
        }

        public ProgressDialog(Context context, int theme)
            : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, false, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context) { Indeterminate = indeterminate };
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }

        public override IEnumerable<string> DumpLines()
        {
            yield return "ProgressDialog" + (this.Title != null ? " title=\"" + this.Title + "\"" : string.Empty)
                + (this.Message != null ? " message=\"" + this.Message + "\"" : string.Empty);
        }
    }
}

namespace Android.Content
{
    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            this.Which = which;
        }

        public int Which { get; private set; }
    }
}
