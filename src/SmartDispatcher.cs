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
        /// Takes the deployment's dispatcher, the UI thread's, which exists before RootVisual is
        /// set; App calls Init from its constructor.
        /// </summary>
        static SmartDispatcher()
        {
            dispatcher = Deployment.Current.Dispatcher;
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
