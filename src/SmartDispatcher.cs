using System;
using System.Windows.Threading;
using System.Windows;

namespace Composite
{
    public class SmartDispatcher
    {
        static Dispatcher dispatcher;

        static Dispatcher UIDispatcher
        {
            get { return dispatcher; }
        }

        /// <summary>
        /// Reads RootVisual once, so the first use of this class must come after RootVisual is set
        /// or the dispatcher will be wrong or null.
        /// </summary>
        static SmartDispatcher()
        {
            dispatcher = Application.Current.RootVisual.Dispatcher;
        }

        #region Public Members

        public static void Dispatch(Action action)
        {
            if (MVVMHelper.DesignMode)
            {
                action();
                return;
            }

            // Off the UI thread the action is queued and runs later; on it, the action runs at
            // once.
            if (!UIDispatcher.CheckAccess())
                UIDispatcher.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Empty on purpose: calling it forces the static constructor to run at a chosen time.
        /// </summary>
        internal static void Init() { }

        #endregion
    }
}
