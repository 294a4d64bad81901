/*
 * Drives a video-options panel that shows and hides like the brush panel: Show and Hide set a flag
 * that storyboard completion clears, so calls made mid-animation are dropped, and Hide saves the
 * view model as the exit animation starts. Its buttons first update the view model's video and
 * pause state, then raise events for the page to act on. After the exit animation, the control is
 * hidden with touch disabled, the view model refreshes its button content, and HideCompleted
 * fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Composite.ViewModels;
using Microsoft.Devices;

namespace Composite.Controls
{
    public partial class VideoOptions : UserControl
    {
        #region Events

        public event Action HideCompleted;

        public event Action PauseClicked;

        public event Action VideoClicked;

        public event Action FlipClicked;

        private bool isTransitioning;

        #endregion

        public VideoOptions()
        {
            this.InitializeComponent();

            // On devices without a front-facing camera the flip button is collapsed, so
            // FlipClicked cannot be raised from it.
            if (!Camera.IsCameraTypeSupported(CameraType.FrontFacing))
            {
                this.ButtonFlip.Visibility = Visibility.Collapsed;
            }

            this.AnimateIn.Completed += AnimateIn_Completed;
            this.AnimateOut.Completed += AnimateOut_Completed;
        }

        #region EventHandlers

        void AnimateIn_Completed(object sender, EventArgs e)
        {
            this.isTransitioning = false;
        }

        void AnimateOut_Completed(object sender, EventArgs e)
        {
            this.isTransitioning = false;
            MainPage.HideAndDisableTouch(this);

            this.ViewModel.SetButtonContent();

            // Notify Mainpage
            if (this.HideCompleted != null)
            {
                this.HideCompleted();
            }
        }

        /// <summary>
        /// Toggles video and always clears pause. Pressing it while paused turns video from off to
        /// on and leaves pause false.
        /// </summary>
        private void ButtonVideo_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsVideoOn = !this.ViewModel.IsVideoOn;
            this.ViewModel.IsPaused = false;
            if (this.VideoClicked != null)
            {
                this.VideoClicked();
            }
        }

        /// <summary>
        /// Keeps the two flags opposite: pausing sets IsVideoOn false and unpausing sets it true,
        /// both before PauseClicked fires.
        /// </summary>
        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsPaused = !this.ViewModel.IsPaused;

            if (this.ViewModel.IsPaused == true)
            {
                this.ViewModel.IsVideoOn = false;
            }
            else
            {
                this.ViewModel.IsVideoOn = true;
            }
            if (this.PauseClicked != null)
            {
                this.PauseClicked();
            }
        }
        private void ButtonFlip_Click(object sender, RoutedEventArgs e)
        {
            if (this.FlipClicked != null)
            {
                this.FlipClicked();
            }
        }

        #endregion

        #region Public Methods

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
        #endregion

        public VideoOptionsViewModel ViewModel
        {

            get
            {

                return this.DataContext as VideoOptionsViewModel;
            }
        }


    }

}
