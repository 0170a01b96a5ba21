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

        public FragmentActivity Activity { get; internal set; }

        public Context Context { get { return this.Activity; } }

        public View View { get; private set; }

        public FragmentManager FragmentManager { get; internal set; }

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public int Id { get { return this.containerId; } }

        public bool IsAdded { get { return this.Activity != null && this.FragmentManager != null && this.FragmentManager.Added.Contains(this); } }

        public bool IsHidden { get; internal set; }

        public bool IsVisible { get { return this.IsAdded && !this.IsHidden && this.View != null && this.View.Visibility == ViewStates.Visible; } }

        public bool IsResumed { get { return this.state == State.Resumed; } }

        public bool IsDetached { get; internal set; }

        public bool IsRemoving { get; internal set; }

        public bool RetainInstance { get; set; }

        public bool UserVisibleHint { get; set; } = true;

        public Resources Resources
        {
            get { return (this.Activity ?? DeviceHost.Application).Resources; }
        }

        public string GetString(int resId)
        {
            return this.Resources.GetString(resId);
        }

        public void StartActivity(Intent intent)
        {
            (this.Activity ?? DeviceHost.Application).StartActivity(intent);
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
        }

        public virtual void OnAttach(Android.App.Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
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

        public virtual void OnDetach()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        /// <summary>Moves the fragment up to the given state (creating and attaching its view on the way).</summary>
        internal void MoveUp(State target)
        {
            if (this.state < State.Created && target >= State.Created)
            {
                this.OnAttach(this.Activity);
                this.OnCreate(null);
                this.state = State.Created;
            }

            if (this.state < State.ActivityCreated && target >= State.ActivityCreated)
            {
                var container = this.containerId != 0 ? this.Activity.FindViewById<ViewGroup>(this.containerId) : null;
                if (this.containerId != 0 && container == null)
                {
                    throw new InvalidOperationException("No view found for id " + Android.Runtime.ResourceTable.NameOf(this.containerId) + " for fragment " + this.GetType().Name);
                }

                this.View = this.OnCreateView(LayoutInflater.From(this.Activity), container, null);
                if (this.View != null)
                {
                    if (container != null)
                    {
                        container.AddView(this.View);
                    }

                    if (this.IsHidden)
                    {
                        this.View.Visibility = ViewStates.Gone;
                    }

                    this.OnViewCreated(this.View, null);
                }

                this.OnActivityCreated(null);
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
        }

        /// <summary>Moves the fragment down to the given state (Initial = destroyed and detached).</summary>
        internal void MoveDown(State target, bool keepInstance = false)
        {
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
                if (this.View != null && this.View.Parent is ViewGroup parent)
                {
                    parent.RemoveView(this.View);
                }

                this.View = null;
                this.state = State.Created;
            }

            if (this.state == State.Created && target < State.Created && !keepInstance)
            {
                this.OnDestroy();
                this.OnDetach();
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

        public override void OnBackPressed()
        {
            if (this.SupportFragmentManager.PopBackStackImmediate())
            {
                return;
            }

            base.OnBackPressed();
        }

        internal override void AfterCreate()
        {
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
        internal readonly List<Fragment> Added = new List<Fragment>();
        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        private readonly Stack<FragmentTransaction> backStack = new Stack<FragmentTransaction>();
        private readonly FragmentActivity activity;
        private Fragment.State current = Fragment.State.Initial;

        internal Fragment.State Current { get { return this.current; } }

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public int BackStackEntryCount { get { return this.backStack.Count; } }

        public IList<Fragment> Fragments { get { return this.Added.ToList(); } }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return this.Added.LastOrDefault(f => f.containerId == id);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return this.Added.LastOrDefault(f => f.Tag == tag);
        }

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (this.pending.Count > 0)
            {
                var transaction = this.pending[0];
                this.pending.RemoveAt(0);
                transaction.Run(false);
                any = true;
            }

            return any;
        }

        public void PopBackStack()
        {
            DeviceHost.Post(() => this.PopBackStackImmediate());
        }

        public bool PopBackStackImmediate()
        {
            this.ExecutePendingTransactions();
            if (this.backStack.Count == 0)
            {
                return false;
            }

            this.backStack.Pop().Run(true);
            return true;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            this.pending.Add(transaction);
            DeviceHost.Post(() => this.ExecutePendingTransactions());
        }

        internal void PushBackStack(FragmentTransaction transaction)
        {
            this.backStack.Push(transaction);
        }

        internal void MoveTo(Fragment.State state)
        {
            this.current = state;
            foreach (var fragment in this.Added.ToList())
            {
                var target = fragment.IsDetached && state > Fragment.State.Created ? Fragment.State.Created : state;
                if (fragment.state < target)
                {
                    fragment.MoveUp(target);
                }
                else
                {
                    fragment.MoveDown(target);
                }
            }
        }

        internal void AddFragment(Fragment fragment)
        {
            if (this.Added.Contains(fragment))
            {
                throw new InvalidOperationException("Fragment already added: " + fragment.GetType().Name);
            }

            fragment.Activity = this.activity;
            fragment.FragmentManager = this;
            fragment.IsRemoving = false;
            fragment.IsDetached = false;
            this.Added.Add(fragment);
            fragment.MoveUp(this.current);
        }

        internal void RemoveFragment(Fragment fragment, bool keepInstance)
        {
            if (!this.Added.Remove(fragment))
            {
                return;
            }

            fragment.IsRemoving = true;
            fragment.MoveDown(Fragment.State.Initial, keepInstance);
            if (!keepInstance)
            {
                fragment.Activity = null;
                fragment.FragmentManager = null;
            }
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
        private readonly List<Op> ops = new List<Op>();
        private readonly List<Op> done = new List<Op>();
        private bool addToBackStack;
        private bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        private enum Kind { Add, Remove, Show, Hide, Attach, Detach }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return this.Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return this.Add(0, fragment, tag);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            this.ops.Add(new Op { Kind = Kind.Add, Fragment = fragment, Container = containerViewId, Tag = tag });
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return this.Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            this.ops.Add(new Op { Kind = Kind.Remove, Container = containerViewId, Replace = true });
            return this.Add(containerViewId, fragment, tag);
        }

        public FragmentTransaction Remove(Fragment fragment) { return this.AddOp(Kind.Remove, fragment); }

        public FragmentTransaction Show(Fragment fragment) { return this.AddOp(Kind.Show, fragment); }

        public FragmentTransaction Hide(Fragment fragment) { return this.AddOp(Kind.Hide, fragment); }

        public FragmentTransaction Attach(Fragment fragment) { return this.AddOp(Kind.Attach, fragment); }

        public FragmentTransaction Detach(Fragment fragment) { return this.AddOp(Kind.Detach, fragment); }

        public FragmentTransaction AddToBackStack(string name)
        {
            this.addToBackStack = true;
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            return this;
        }

        public int Commit()
        {
            if (this.committed)
            {
                throw new InvalidOperationException("commit already called");
            }

            this.committed = true;
            this.manager.Enqueue(this);
            return 0;
        }

        public int CommitAllowingStateLoss()
        {
            return this.Commit();
        }

        private FragmentTransaction AddOp(Kind kind, Fragment fragment)
        {
            this.ops.Add(new Op { Kind = kind, Fragment = fragment });
            return this;
        }

        /// <summary>Runs the operations, or (for a back-stack pop) undoes the ones that ran.</summary>
        internal void Run(bool reverse)
        {
            var keep = this.addToBackStack;
            if (!reverse)
            {
                foreach (var op in this.ops)
                {
                    if (op.Replace)
                    {
                        foreach (var old in this.manager.Added.Where(f => f.containerId == op.Container).ToList())
                        {
                            this.done.Add(new Op { Kind = Kind.Remove, Fragment = old, Container = old.containerId, Tag = old.Tag });
                            this.manager.RemoveFragment(old, keep);
                        }
                    }
                    else
                    {
                        this.Apply(op.Kind, op.Fragment, op.Container, op.Tag, keep);
                        this.done.Add(op);
                    }
                }

                if (keep)
                {
                    this.manager.PushBackStack(this);
                }

                return;
            }

            for (var i = this.done.Count - 1; i >= 0; i--)
            {
                var op = this.done[i];
                var undo = op.Kind == Kind.Add ? Kind.Remove : op.Kind == Kind.Remove ? Kind.Add : op.Kind == Kind.Show ? Kind.Hide
                    : op.Kind == Kind.Hide ? Kind.Show : op.Kind == Kind.Attach ? Kind.Detach : Kind.Attach;
                this.Apply(undo, op.Fragment, op.Container != 0 ? op.Container : op.Fragment.containerId, op.Tag ?? op.Fragment.Tag, false);
            }
        }

        private void Apply(Kind kind, Fragment fragment, int container, string tag, bool keep)
        {
            switch (kind)
            {
                case Kind.Add:
                    fragment.containerId = container;
                    fragment.Tag = tag;
                    this.manager.AddFragment(fragment);
                    break;
                case Kind.Remove:
                    this.manager.RemoveFragment(fragment, keep);
                    break;
                case Kind.Show:
                    this.manager.SetHidden(fragment, false);
                    break;
                case Kind.Hide:
                    this.manager.SetHidden(fragment, true);
                    break;
                case Kind.Detach:
                    fragment.IsDetached = true;
                    fragment.MoveDown(Fragment.State.Created);
                    break;
                case Kind.Attach:
                    fragment.IsDetached = false;
                    fragment.MoveUp(this.manager.Current);
                    break;
            }
        }

        private sealed class Op
        {
            public Kind Kind;
            public Fragment Fragment;
            public int Container;
            public string Tag;
            public bool Replace;
        }
    }
}
