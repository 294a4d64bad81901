/*
 * Slides a brush-options panel in and out. Show and Hide start storyboards and set a flag that the
 * storyboards' Completed handlers clear, so calls made mid-animation are dropped. Hide saves the
 * view model as the exit animation starts. When that animation ends, MainPage hides the control
 * and disables its touch, and then HideCompleted fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Composite.ViewModels;

namespace Composite.Controls
{
    public partial class BrushOptions : UserControl
    {
        #region Events

        public event Action HideCompleted;

        #endregion

        /// <summary>
        /// Show and Hide set this flag and either storyboard's completion clears it. While it is
        /// true, both calls return at once.
        /// </summary>
        bool isTransitioning;


        public BrushOptions()
        {
            this.InitializeComponent();

            this.AnimateIn.Completed += AnimateIn_Completed;
            this.AnimateOut.Completed += AnimateOut_Completed;
        }

        #region EventHanlders

        void AnimateIn_Completed(object sender, EventArgs e)
        {
            this.isTransitioning = false;
        }

        void AnimateOut_Completed(object sender, EventArgs e)
        {
            this.isTransitioning = false;

            MainPage.HideAndDisableTouch(this);

            // Notify Mainpage
            if (this.HideCompleted != null)
            {
                this.HideCompleted();
            }
        }

        /// <summary>
        /// Restores the view model's default brush values. Nothing is written to settings until
        /// Hide runs.
        /// </summary>
        private void buttonReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ViewModel.Reset();
        }
        #endregion
        internal void Show()
        {
            if (this.isTransitioning)
            {
                return;
            }
            this.isTransitioning = true;
            MainPage.ShowAndEnableTouch(this);
            this.AnimateIn.Begin();
        }

        internal void Hide()
        {
            if (this.isTransitioning)
            {
                return;
            }
            this.isTransitioning = true;

            this.AnimateOut.Begin();

            this.ViewModel.Save();
        }


        /// <summary>
        /// Null when DataContext is not a BrushOptionsViewModel.
        /// </summary>
        public BrushOptionsViewModel ViewModel
        {

            get
            {

                return this.DataContext as BrushOptionsViewModel;
            }
        }

    }
}
