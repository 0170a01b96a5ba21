// Stand-in for the support library's Android.Support.V4.App (Fragment, FragmentActivity, FragmentManager,
// FragmentTransaction): a fragment follows its activity's lifecycle and its view is added to the container view.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        internal enum State { Initial, Created, ActivityCreated, Started, Resumed }

        internal State state;
        internal int containerId;
        internal string tag;

        public FragmentActivity Activity { get; internal set; }

        public View View { get; private set; }

        public bool IsHidden { get; internal set; }

        public Resources Resources
        {
            // With no activity this falls back to the application's resources, where the support
            // library's Fragment throws IllegalStateException because it is not attached.
            get { return (this.Activity ?? DeviceHost.Application).Resources; }
        }

        /// <summary>
        /// Likewise falls back to the application instead of throwing when the fragment is not
        /// attached.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            (this.Activity ?? DeviceHost.Application).StartActivity(intent);
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        /// <summary>Moves the fragment up or down to the given state, creating its view into the container on the way up.</summary>
        internal void MoveTo(State target)
        {
            if (this.state < State.Created && target >= State.Created)
            {
                // The saved state is always null, since this stub restores no instance state.
                this.OnCreate(null);
                this.state = State.Created;
            }

            if (this.state < State.ActivityCreated && target >= State.ActivityCreated)
            {
                var container = this.Activity.FindViewById<ViewGroup>(this.containerId);
                if (container == null)
                {
                    // The support library throws IllegalArgumentException (no view found for the
                    // id) here; this stub throws InvalidOperationException.
                    throw new InvalidOperationException(this.GetType().Name + " has no container: the activity holds no view " + Android.Runtime.ResourceTable.NameOf(this.containerId));
                }

                // OnAttach, OnActivityCreated and OnViewCreated are never called; only
                // OnCreateView builds the view.
                this.View = this.OnCreateView(LayoutInflater.From(this.Activity), container, null);
                if (this.View != null)
                {
                    container.AddView(this.View);
                    if (this.IsHidden)
                    {
                        this.View.Visibility = ViewStates.Gone;
                    }
                }

                this.state = State.ActivityCreated;
            }

            if (this.state < State.Started && target >= State.Started)
            {
                this.OnStart();
                this.state = State.Started;
            }

            if (this.state < State.Resumed && target >= State.Resumed)
            {
                this.OnResume();
                this.state = State.Resumed;
            }

            if (this.state == State.Resumed && target < State.Resumed)
            {
                this.OnPause();
                this.state = State.Started;
            }

            if (this.state == State.Started && target < State.Started)
            {
                this.OnStop();
                this.state = State.ActivityCreated;
            }

            if (this.state == State.ActivityCreated && target < State.ActivityCreated)
            {
                this.OnDestroyView();
                (this.View?.Parent as ViewGroup)?.RemoveView(this.View);
                this.View = null;
                this.state = State.Created;
            }

            if (this.state == State.Created && target < State.Created)
            {
                this.OnDestroy();
                this.state = State.Initial;
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager
        {
            get { return this.fragmentManager ?? (this.fragmentManager = new FragmentManager(this)); }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SupportFragmentManager.MoveTo(Fragment.State.Created);
        }

        internal override void AfterStart()
        {
            this.SupportFragmentManager.ExecutePendingTransactions();
            this.SupportFragmentManager.MoveTo(Fragment.State.Started);
        }

        internal override void AfterResume()
        {
            this.SupportFragmentManager.MoveTo(Fragment.State.Resumed);
        }

        internal override void BeforePause()
        {
            this.SupportFragmentManager.MoveTo(Fragment.State.Started);
        }

        internal override void BeforeStop()
        {
            this.SupportFragmentManager.MoveTo(Fragment.State.ActivityCreated);
        }

        internal override void BeforeDestroy()
        {
            this.SupportFragmentManager.MoveTo(Fragment.State.Initial);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<Action> pending = new List<Action>();
        private readonly FragmentActivity activity;
        private Fragment.State current = Fragment.State.Initial;

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return this.added.LastOrDefault(f => f.tag == tag);
        }

        public bool ExecutePendingTransactions()
        {
            var any = this.pending.Count > 0;
            while (this.pending.Count > 0)
            {
                var transaction = this.pending[0];
                this.pending.RemoveAt(0);
                transaction();
            }

            return any;
        }

        internal void Enqueue(Action transaction)
        {
            this.pending.Add(transaction);
            DeviceHost.Post(() => this.ExecutePendingTransactions());
        }

        internal void MoveTo(Fragment.State state)
        {
            this.current = state;
            foreach (var fragment in this.added.ToList())
            {
                fragment.MoveTo(state);
            }
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            if (this.added.Contains(fragment))
            {
                throw new InvalidOperationException("The manager holds this fragment already: " + fragment.GetType().Name);
            }

            fragment.Activity = this.activity;
            fragment.containerId = containerId;
            fragment.tag = tag;
            this.added.Add(fragment);
            fragment.MoveTo(this.current);
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
            {
                return;
            }

            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }

            fragment.OnHiddenChanged(hidden);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> ops = new List<Action>();
        private bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            this.ops.Add(() => this.manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            this.ops.Add(() => this.manager.SetHidden(fragment, false));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            this.ops.Add(() => this.manager.SetHidden(fragment, true));
            return this;
        }

        /// <summary>Queues the transaction; it runs on the UI thread (or at ExecutePendingTransactions / the activity's start).</summary>
        public int Commit()
        {
            if (this.committed)
            {
                throw new InvalidOperationException("This transaction has been committed before");
            }

            this.committed = true;
            this.manager.Enqueue(() => this.ops.ForEach(op => op()));
            // Always returns 0, where the support library returns the back stack entry id, or a
            // negative number when the transaction was not added to the back stack.
            return 0;
        }
    }
}
