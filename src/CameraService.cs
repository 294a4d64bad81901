using System;
using System.Windows.Media;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Composite {
	/// <summary>
	/// this wraps the phone's camera
	/// </summary>
	public class CameraService {
		PhotoCamera photoCamera;
		private Thread backgroundPoll;
		bool isPollingEnabled;

		List<byte[]> frameBuffers;  //byte array are reference types

		int currentPollIndex;   //make sure this will always be between 0,1

		public int ResolutionX { get; private set; }
		public int ResolutionY { get; private set; }

		/// <summary>
		/// This is a cached staging place to throw
		/// the captured pixel data to when we are taking
		/// a photo
		/// </summary>
		int[] pixelData;

		/// <summary>
		/// is this the front camera?
		/// </summary>
		public static bool IsFrontCamera;
		private bool isCameraOn;

		public bool IsCameraOn {
			get { return this.isCameraOn; }
		}
		private CameraType cameraType;

		public CameraType CameraType {
			get { return this.cameraType; }
		}

		private VideoBrush videoBrush;

		public VideoBrush LiveFeedBrush {
			get { return this.videoBrush; }
		}

		public YCbCrPixelLayout YCbCrPixelLayout {
			get {
				return this.photoCamera.YCbCrPixelLayout;
			}
		}

		//==============

		private bool isCameraFlippable;
		public bool IsCameraFlippable {
			get { return this.isCameraFlippable; }
		}

		public event Action<bool> CameraInitialized;

		//==============
		object threadLock = new object();
		public CameraService() {
			this.cameraType = CameraType.Primary;

			//this is if the device supports both cameras
			this.isCameraFlippable =
				PhotoCamera.IsCameraTypeSupported(CameraType.FrontFacing);

			frameBuffers = new List<byte[]>();
		}

		//this runs in a background thread and reads out of the camera 
		private void PollCamera() {
			// Runs on the background thread and sizes each buffer from the camera's YCbCr layout,
			// so the buffers are only valid for the camera that was live when polling started.
			int bufferSize = this.photoCamera.YCbCrPixelLayout.RequiredBufferSize;

			//setup two buffers
			const int NumberOfBuffers = 2;

			// The buffers of an earlier start are dropped, so after a restart or flip both are
			// sized for the camera now live.
			this.frameBuffers.Clear();
			for (int i = 0; i < NumberOfBuffers; ++i) {
				this.frameBuffers.Add(new byte[bufferSize]);
			}

			//place it into both buffers
			while (this.isPollingEnabled) {
				// Attempt to lock so we don't blow up

				try {
					byte[] lockObject = this.frameBuffers[this.currentPollIndex];

					// Locking on the buffer itself lets a reader lock the same array; the recheck
					// below stops a write after teardown has cleared the flag.
					lock (lockObject) {
						// Event this thread has finished, don't update underlying buffer
						if (this.isPollingEnabled == false) {
							break;
						}

						// The index flips only after a successful fill, so the other slot holds
						// the last complete frame.
						this.photoCamera.GetPreviewBufferYCbCr(this.frameBuffers[this.currentPollIndex]);
						//flip index from 1 to 0
						this.currentPollIndex = (this.currentPollIndex == 1) ? 0 : 1;
					}
				} catch (Exception) {
					// Attempt to prevent a crash if still taking capture---unlikely to happen
				}
				// Force give CPU back until camera polling is stopped
				Thread.Sleep(32);

				//grab sleeps, allow other threads to work for a bit
			}
		}

		public void Init() {

			this.InitCamera();

			if (this.videoBrush == null) {
				this.videoBrush = new VideoBrush();
			}

			//This rotates the device depending on the camera settings
			//well, it works for the back camera anyways
			if (this.photoCamera.CameraType == CameraType.Primary) {
				this.videoBrush.RelativeTransform = null;
				// Assigning a fresh transform replaces any mirror left from the front camera.
				this.videoBrush.RelativeTransform = new CompositeTransform() {
					CenterX = .5, //center image on the brush
					CenterY = .5,
				};
			} else if (this.photoCamera.CameraType == CameraType.FrontFacing) {

				this.videoBrush.RelativeTransform = null;
				// The front camera preview is mirrored so it moves like a mirror; ScaleX -1 around
				// centre 0.5 flips it in place.
				this.videoBrush.RelativeTransform = new CompositeTransform() {
					CenterX = .5, //center image on the brush
					CenterY = .5,
					Rotation = 0.0,
					ScaleX = -1.0, //mirror the front camera horizontally
				};
			}
			CameraService.IsFrontCamera = photoCamera.CameraType == CameraType.FrontFacing;

			// The camera is still initializing here; preview starts once Initialized fires.
			this.videoBrush.SetSource(this.photoCamera);
		}

		void InitCamera() {
			//tear down the camera so we don't get an exception if already running
			TearDownCamera();

			//create a new camera
			this.photoCamera = new PhotoCamera(this.cameraType);

			//register the callback to be called when the camera is initialized
			//(takes a few ms)
			this.photoCamera.Initialized += new EventHandler<CameraOperationCompletedEventArgs>(this.photoCamera_Initialized);
		}


		/// <summary>
		/// Raised by the camera once startup completes; on failure polling never starts and
		/// listeners get false.
		/// </summary>
		void photoCamera_Initialized(object sender, CameraOperationCompletedEventArgs e) {
			if (!e.Succeeded) {
				if (this.CameraInitialized != null) {
					this.CameraInitialized.Invoke(false);
				}

				return;
			}

			this.ResolutionX = (int)this.photoCamera.PreviewResolution.Width;
			this.ResolutionY = (int)this.photoCamera.PreviewResolution.Height;

			this.isCameraOn = true;
			this.isPollingEnabled = true; //start/enable poll read

			this.backgroundPoll = new Thread(PollCamera);
			this.backgroundPoll.Start();

			if (this.CameraInitialized != null) {
				this.CameraInitialized.Invoke(true);
			}


		}



		void TearDownCamera() {
			if (this.photoCamera != null) {
				this.isCameraOn = false;
				this.isPollingEnabled = false; //turn off polling

				//wait for my own thread to finish (join into this one)
				if (this.backgroundPoll != null) {
					// Join blocks the caller until the poll loop sees the cleared flag, at most
					// one sleep of about 32 ms, so the camera is not disposed while being read.
					this.backgroundPoll.Join();
				}

				//release the camera
				this.photoCamera.Initialized -= new EventHandler<CameraOperationCompletedEventArgs>(this.photoCamera_Initialized);

				this.photoCamera.Dispose();
				this.photoCamera = null;
			}
		}


		/// <summary>
		/// Reuses one array, made anew when the preview resolution changes. Returns null when no
		/// camera exists.
		/// </summary>
		internal int[] CaptureLatestFrame() {
			//Fill the staging area with the video feed being feeded back
			if (this.photoCamera != null) {

				if (this.pixelData == null || this.pixelData.Length != this.ResolutionX * this.ResolutionY)
					this.pixelData = new int[this.ResolutionX * this.ResolutionY];


				//this actually does the capture
				this.photoCamera.GetPreviewBufferArgb32(this.pixelData);

				return this.pixelData;

			} else {
				return null;
			}
		}

		/// <summary>
		/// Returns the shared buffer itself, not a copy, so its contents can change once the poller
		/// wraps round to it. Returns null until the poller has made its two buffers.
		/// </summary>
		internal byte[] CaptureLatestYCbCrFrame() {
			if (this.photoCamera != null && this.frameBuffers.Count > 1) {
				//the other buffer holds the most recent complete frame,
				//while the polling thread writes into the current one

				//flip from 1 to 0, 0 to 1
				int readToIndex = (currentPollIndex == 1) ? 0 : 1;

				return frameBuffers[readToIndex];

			} else {
				//failure
				return null;
			}

		}
		//------------------





		internal void FlipCamera() {
			// Does nothing on devices without a front camera.
			if (this.IsCameraFlippable) {
				TearDownCamera();

				if (this.cameraType == CameraType.Primary) {
					this.cameraType = CameraType.FrontFacing;
				} else if (this.cameraType == CameraType.FrontFacing) {
					this.cameraType = CameraType.Primary;
				}

				Init();
			}
		}

		internal void VideoToggle() {
			if (!this.isCameraOn) {
				Init();
			} else {
				TearDownCamera();
			}
		}

		internal void Stop() {
			TearDownCamera();
			// Dropping the brush makes the next Init create a new one.
			this.videoBrush = null;
		}
	}
}
