/*
 * Holds video state: whether video is on or paused, and which camera type is in use.
 */
using Microsoft.Devices;

namespace Composite.Models
{
    public class Video
    {

        #region Public Members

        public bool IsVideoOn { get; set; }

        public bool IsPaused { get; set; }

        public CameraType CameraUsed { get; set; }

        #endregion

        #region Constructors

        public Video()
        {



        }

        #endregion

    }
}
