/*
 * View model for the video option buttons. It holds whether video is on, whether it is paused and
 * which camera is used, and derives the button labels and whether pause is enabled from those
 * flags. Property setters only store the value and notify, so callers must call SetButtonContent
 * after changing IsVideoOn or IsPaused to refresh the labels. Save copies the three flags into a
 * new Video object on Settings.Default.
 */
using Composite.Resources;
using Microsoft.Devices;
using Composite.Models;

namespace Composite.ViewModels
{
    public class VideoOptionsViewModel : ViewModelBase
    {
        private bool isVideoOn;
        public bool IsVideoOn
        {
            get { return isVideoOn; }
            set { this.CheckForPropertyChanged(ref isVideoOn, value, "IsVideoOn"); }

        }

        private bool isPaused;
        public bool IsPaused
        {
            get { return isPaused; }
            set { this.CheckForPropertyChanged(ref isPaused, value, "IsPaused"); }
        }

        private bool isPauseEnabled;
        public bool IsPauseEnabled
        {
            get { return isPauseEnabled; }
            set { this.CheckForPropertyChanged(ref isPauseEnabled, value, "IsPauseEnabled"); }
        }

        private CameraType cameraUsed;
        public CameraType CameraUsed
        {
            get { return cameraUsed; }
            set { this.CheckForPropertyChanged(ref cameraUsed, value, "CameraUsed"); }
        }
        private string videoContent;

        public string VideoContent
        {
            get { return videoContent; }
            set { this.CheckForPropertyChanged(ref videoContent, value, "VideoContent"); }
        }

        private string pauseContent;

        public string PauseContent
        {
            get { return pauseContent; }
            set { this.CheckForPropertyChanged(ref pauseContent, value, "PauseContent"); }
        }
        
        public VideoOptionsViewModel()
        {
            GetDefaults();
        }

        private void GetDefaults()
        {
            // The backing booleans already start false, so these three setters raise no event
            // here.
            IsVideoOn = false;
            IsPaused = false;
            IsPauseEnabled = false;
            CameraUsed = CameraType.Primary;
            SetButtonContent();
        }

        /// <summary>
        /// The video label shows the off text while video is on and the on text while it is off;
        /// the pause label follows IsPaused in the same way.
        /// </summary>
        public void SetButtonContent()
        {
            if (IsVideoOn == true)
            {
                VideoContent = AppResources.VideoCameraOff;
            }
            else
            {
                VideoContent = AppResources.VideoCameraOn;
            }
            if (IsPaused == true)
            {
                PauseContent = AppResources.VideoPauseOff;
            }
            else
            {
                PauseContent = AppResources.VideoPauseOn;
            }
            // Pause is enabled when video is on, or when video is off but still paused; only video
            // off and not paused disables it.
            if (IsVideoOn==true)
            {
                IsPauseEnabled = true;
            }
            else
            {
                IsPauseEnabled = false;
                if (IsPaused == true)
                {
                    IsPauseEnabled = true;
                }
            }
        }

        public void Save()
        {
            // The labels and IsPauseEnabled are not saved, because SetButtonContent rebuilds them
            // from the flags.
            Video videoSettings = new Video();
            videoSettings.IsVideoOn = this.IsVideoOn;
            videoSettings.IsPaused = this.IsPaused;
            videoSettings.CameraUsed = this.CameraUsed;
            Settings.Default.Video = videoSettings;
        }
    }

}
