/*
 * Runs a painting page that draws onto a canvas image using live or frozen camera frames. Overlay
 * panels for brush effects, brush options, video and undo are created hidden in the constructor,
 * opened from application bar buttons, and closed by the back key, a touch outside them, or their
 * own events. Static fields record the open panel and whether touches paint, and
 * HideAndDisableTouch and ShowAndEnableTouch switch between those two modes. Navigating to the
 * page starts the camera and restores the canvas from raw pixels in isolated storage; navigating
 * away stops the camera and writes the pixels and a tile preview.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using Composite.Resources;
using Composite.Models;
using Composite.Controls;
using System.Threading;


namespace Composite
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            // Each overlay is built, wired, hidden and added to LayoutRoot, so after the
            // constructor activeWindow is null and isManipulationActive is true, meaning touches
            // paint.
            InitializeComponent();
            brushEffects = new BrushEffects();
            brushEffects.ShowCompleted += brushEffects_ShowCompleted;
            brushEffects.PreviewClicked += brushEffects_PreviewClicked;
            HideAndDisableTouch(brushEffects);
            LayoutRoot.Children.Add(brushEffects);

            brushOptions = new BrushOptions();
            HideAndDisableTouch(brushOptions);
            LayoutRoot.Children.Add(brushOptions);

            videoOptions = new VideoOptions();
            videoOptions.PauseClicked += videoOptions_PauseClicked;
            videoOptions.VideoClicked += videoOptions_VideoClicked;
            videoOptions.FlipClicked += videoOptions_FlipClicked;
            HideAndDisableTouch(videoOptions);
            LayoutRoot.Children.Add(videoOptions);

            undoControl = new Undo();
            undoControl.UndoClicked += undoControl_UndoClicked;
            undoControl.RedoClicked += undoControl_RedoClicked;
            HideAndDisableTouch(undoControl);
            LayoutRoot.Children.Add(undoControl);

            // Pixel size used for the paint engine canvas, the paused-frame bitmap, the photo
            // re-encode and the saved JPEG.
            renderSize = new Point(640, 480);

            // The field initializer leaves photoPicker null, so this branch runs on each
            // construction and subscribes the Completed handler once per page instance.
            if (photoPicker == null)
            {
                photoPicker = new PhotoChooserTask();
                photoPicker.Completed += photoPicker_Completed;
            }

            if (marketplaceTask == null)
            {
                marketplaceTask = new MarketplaceDetailTask();
                marketplaceTask.ContentType = MarketplaceContentType.Applications;
            }

            Loaded += MainPage_Loaded;
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (cameraPaused == null)
            {
                // Sized to renderSize, 640 by 480, because camera frames are copied straight into
                // its Pixels array in the paint and pause handlers.
                cameraPaused = new WriteableBitmap((int)renderSize.X, (int)renderSize.Y);
            }

            ApplicationBar.IsVisible = true;

            if (!Settings.Default.TrialMode.FirstRunDate.HasValue)
            {
                // Records the first run only once; LimitFunctionality later measures the 30-day
                // trial from this date.
                Settings.Default.TrialMode.FirstRunDate = DateTime.Now;
                TrialMode stuff = Settings.Default.TrialMode;
                // Assigning the modified object back passes the change through the TrialMode
                // property setter, not only through the nested object.
                Settings.Default.TrialMode = stuff;
            }

            if (Settings.Default.Guide.IsGuideNecessary)
            {
                // The flag is cleared before the prompt, so the guide offer appears once whichever
                // button the user picks.
                Settings.Default.Guide.IsGuideNecessary = false;
                Guide stuff = Settings.Default.Guide;
                Settings.Default.Guide = stuff;
                var result = MessageBox.Show(AppResources.UserGuidePromptText, AppResources.UserGuidePromptCaption, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    Uri uri = new Uri("/Views/UserGuide.xaml", UriKind.Relative);
                    NavigationService.Navigate(uri);
                }
            }

            // Page size captured here is what renderCanvas_PaintStarted compares against the open
            // panel's size to decide whether a touch lands on the panel.
            thisWidth = (int)ActualWidth;
            thisHeight = (int)ActualHeight;
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Only LandscapeLeft changes layout here: side panels move to the right edge, bottom
            // panels stretch, and the canvas gets a 38 left and 72 right margin.
            if (e.Orientation == PageOrientation.LandscapeLeft)
            {
                if (brushEffects != null)
                    brushEffects.HorizontalAlignment = HorizontalAlignment.Right;
                if (brushOptions != null)
                    brushOptions.HorizontalAlignment = HorizontalAlignment.Right;
                if (videoOptions != null)
                {
                    videoOptions.VerticalAlignment = VerticalAlignment.Bottom;
                    videoOptions.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                if (undoControl != null)
                {
                    undoControl.VerticalAlignment = VerticalAlignment.Bottom;
                    undoControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                if (renderCanvas != null)
                    renderCanvas.Margin = new Thickness(38, 0, 72, 0);
            }
            base.OnOrientationChanged(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A new CameraService is created on every arrival because OnNavigatedFrom stops and
            // discards the previous one.
            camera = new CameraService();
            camera.CameraInitialized += camera_CameraInitialized;
            camera.Init();

            // Guarded so returning to the page does not subscribe the paint handlers a second
            // time.
            if (!isInitialized)
            {
                renderCanvas.PaintStarted += renderCanvas_PaintStarted;
                renderCanvas.Painting += renderCanvas_Painting;
                renderCanvas.PaintCompleted += renderCanvas_PaintCompleted;
            }

            // Skipped after the photo chooser returns, since photoPicker_Completed already
            // replaced the engine and canvas with the chosen photo. The bool from
            // LoadPersistedCanvas is ignored; with no stored file the new engine's canvas stays as
            // created.
            if (!isChoosingPhoto && !isInitialized)
            {
                if (engine == null)
                {
                    engine = new PaintEngine(renderSize);
                }

                renderCanvas.SetCanvas(engine.CanvasImage);

                // Only load the previously persisted canvas if a change has not been made
                // such as when a photo has been selected
                LoadPersistedCanvas();
            }

            isInitialized = true;
            isChoosingPhoto = false;

            renderCanvas.StartTouchPoll();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Touch polling and the camera stop before saving, so no stroke changes the pixels
            // while they are written out.
            renderCanvas.ShutdownTouchPoll();
           
            camera.Stop();
            camera = null;
            
            SaveState();

            base.OnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Cancels navigation only when a panel was closed, so Back first dismisses an open
            // panel and only leaves the page when none is open.
            e.Cancel = HideActiveWindow();
            base.OnBackKeyPress(e);
        }

        WriteableBitmap cameraPaused;
        /// <summary>
        /// Reads the raw pixel dump written by SaveCanvas; the file has no image header, only four
        /// bytes per int pixel. For 640 by 480 that is 307,200 pixels, or 1,228,800 bytes copied
        /// into the engine canvas.
        /// </summary>
        bool LoadPersistedCanvas()
        {
            bool success = false;
            // Get isolated storage file
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string filename = "CompositeCanvas.bmp";
                if (isoStore.FileExists(filename))
                {
                    using (var filestream = new IsolatedStorageFileStream(filename, FileMode.Open, isoStore))
                    {
                        using (var reader = new BinaryReader(filestream))
                        {
                            // Four bytes per pixel because each entry of Pixels is a 32-bit int.
                            int count = (engine.CanvasImage.Pixels.Length * 4);
                            byte[] bytes = new byte[count];
                            reader.Read(bytes, 0, count);
                            Buffer.BlockCopy(bytes, 0, engine.CanvasImage.Pixels, 0, count);
                            success = true;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Loads a blank content image that serves as the render target for both the tile preview
        /// and the photo saved to the phone.
        /// </summary>
        WriteableBitmap LoadCanvasFromContent()
        {
            WriteableBitmap bmp;
            Uri uri = new Uri("/Resources/Images/blank_480.jpg", UriKind.Relative);
            bmp = new WriteableBitmap(new BitmapImage(uri) { CreateOptions = BitmapCreateOptions.None });

            return bmp;
        }

        public void SaveState()
        {
            CreateTileImage();

            // The first active tile is updated so its back shows the preview JPEG that
            // CreateTileImage writes just before.
            ShellTile ActiveTile = ShellTile.ActiveTiles.First();
            if (ActiveTile != null)
            {
                StandardTileData NewTileData = new StandardTileData
                {
                    BackBackgroundImage = new Uri("isostore:/Shared/ShellContent/savedTile.jpg", UriKind.Absolute)
                };
                ActiveTile.Update(NewTileData);
            }

            SaveCanvas();
        }

        /// <summary>
        /// Writes the canvas as raw int pixels in the same layout LoadPersistedCanvas expects;
        /// FileMode.Create replaces any earlier file.
        /// </summary>
        void SaveCanvas()
        {
            if (engine.CanvasImage != null)
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var filestream = new IsolatedStorageFileStream("CompositeCanvas.bmp", FileMode.Create, isoStore))
                    {
                        using (var writer = new BinaryWriter(filestream))
                        {
                            int count = (engine.CanvasImage.Pixels.Length * 4);
                            byte[] bytes = new byte[count];
                            Buffer.BlockCopy(engine.CanvasImage.Pixels, 0, bytes, 0, count);
                            writer.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
        }

        WriteableBitmap canvas;
        bool isCanvasLoaded = false;

        /// <summary>
        /// The blank bitmap is loaded lazily once and reused; each call renders the current canvas
        /// onto it through an Image element.
        /// </summary>
        void CreateTileImage()
        {
            if (!isCanvasLoaded)
            {
                canvas = LoadCanvasFromContent();
                isCanvasLoaded = true;
            }

            if (engine.CanvasImage != null)
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Tile images are read from the Shared/ShellContent folder of isolated
                    // storage, which matches the isostore URI passed in SaveState.
                    using (var filestream = new IsolatedStorageFileStream("/Shared/ShellContent/savedTile.jpg", FileMode.Create, isoStore))
                    {
                        Image image = new Image();
                        image.Source = engine.CanvasImage; 
             
                        canvas.Render(image, null);
                        canvas.Invalidate();
                        // Encodes the rendered bitmap scaled to 173 by 173 at quality 100 for the
                        // tile back.
                        canvas.SaveJpeg(filestream, 173, 173, 0, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Opening a panel makes it visible and hit-testable, records it and its size for hit
        /// testing, and turns painting off so touches on the canvas dismiss the panel.
        /// </summary>
        public static void ShowAndEnableTouch(UIElement el)
        {
            el.Opacity = 1;
            el.IsHitTestVisible = true;
            activeWindow = el as FrameworkElement;
            activeWindowWidth = (int)activeWindow.ActualWidth;
            activeWindowHeight = (int)activeWindow.ActualHeight;
            isManipulationActive = false;
        }

        /// <summary>
        /// Clears the panel record and re-enables painting; the size fields drop to zero.
        /// </summary>
        public static void HideAndDisableTouch(UIElement el)
        {
            el.Opacity = 0;
            el.IsHitTestVisible = false;
            activeWindow = null; 
            activeWindowWidth = 0;
            activeWindowHeight = 0;
            isManipulationActive = true;
        }

        /// <summary>
        /// Starts the hide animation of the open panel, matched by its Name, and subscribes a
        /// one-shot HideCompleted handler that restores the application bar. Returns false when no
        /// panel is open or the name matches no case.
        /// </summary>
        private bool HideActiveWindow()
        {
            bool result = false;
            if (activeWindow != null)
            {
                switch(activeWindow.Name)
                {
                    case "brushEffects":
                        result = true;
                        brushEffects.HideCompleted += brushEffects_HideCompleted;
                        brushEffects.Hide();
                        break;
                    case "brushOptions":
                        result = true;
                        brushOptions.HideCompleted += brushOptions_HideCompleted;
                        brushOptions.Hide();
                        break;
                    case "videoOptions":
                        result = true;
                        HideVideoOptions();
                        break;
                    case "undo":
                        result = true;
                        undoControl.HideCompleted += undoControl_HideCompleted;
                        undoControl.Hide();
                        break;
                }
            }

            return result;
        }

        void camera_CameraInitialized(bool success)
        {
            // Unsubscribed at once so the handler runs only for this initialization.
            camera.CameraInitialized -= camera_CameraInitialized;
            if (success)
            {
                // The live brush is attached through SmartDispatcher, as are the other canvas
                // display changes on this page.
                SmartDispatcher.Dispatch(() => {
                    renderCanvas.SetCameraFeed(camera.LiveFeedBrush);
                });
            }
        }

        static bool isManipulationActive = false;
        void renderCanvas_PaintStarted(Point start)
        {
            // Painting happens only when no panel is open and the camera is on; otherwise the
            // touch is treated as a tap outside the open panel.
            if (isManipulationActive && camera.IsCameraOn)
            {
                // The snapshot is taken before the stroke starts, so one undo returns the canvas
                // to how it was before this whole stroke.
                Settings.Default.Undo.Store(engine.CanvasImage.Pixels);

                // With pause-while-painting set and the video not already paused, the current
                // frame is frozen for the stroke; when the feed is visible, the still replaces it
                // on screen until PaintCompleted.
                if (Settings.Default.Brush.IsPausedWhenPainting && !isVideoPaused)
                {
                    int[] result = camera.CaptureLatestFrame();
                    Array.Copy(result, cameraPaused.Pixels, result.Length);
                    engine.SetPausedVideoImage(cameraPaused.Pixels);

                    if (isVideoOn)
                    {
                        SmartDispatcher.Dispatch(() => {
                            renderCanvas.ClearCameraVisibility();
                            renderCanvas.SetCameraPause(cameraPaused);
                        });
                    }
                }

                // Supplies the engine with the latest YCbCr frame for the stroke; a null frame
                // leaves the engine's previous image in place.
                byte[] bytes = camera.CaptureLatestYCbCrFrame();
                if (bytes != null)
                {
                    engine.SetCurrentVideoImage(bytes, camera.YCbCrPixelLayout);
                }

                engine.StartDraw(start);
            }
            else
            {
                // A zero width difference means the panel spans the full page width and sits at
                // the bottom, so only its height is tested. Example: page 480 by 800, panel 480 by
                // 200; a touch at Y 650 is above 600 and ignored, one at Y 300 closes the panel.
                if (thisWidth - activeWindowWidth == 0)
                {
                    if (start.Y > (thisHeight - activeWindowHeight))
                        return;
                }
                else
                {
                    // Otherwise the panel is a side column at the right. Example: page 800 wide,
                    // panel 300 wide; a touch at X 600 is past 500 and ignored.
                    if (start.X > (thisWidth - activeWindowWidth))
                        return;
                }

                SmartDispatcher.Dispatch(() => { HideActiveWindow(); });
            }
        }

        void renderCanvas_Painting(Point start, Point linearVelocity)
        {
            if (isManipulationActive && camera.IsCameraOn)
            {
                // Without pause-while-painting, a fresh frame is fed on every move so the stroke
                // keeps sampling the live video.
                if (!Settings.Default.Brush.IsPausedWhenPainting)
                {
                    byte[] bytes = camera.CaptureLatestYCbCrFrame();
                    if (bytes != null)
                    {
                        engine.SetCurrentVideoImage(bytes, camera.YCbCrPixelLayout);
                    }
                }

                engine.DoDrawing(start, linearVelocity);
            }
        }

        void renderCanvas_PaintCompleted()
        {
            // Restores the live feed under the same conditions in which PaintStarted swapped it
            // for the still frame.
            if (isManipulationActive && camera.IsCameraOn && Settings.Default.Brush.IsPausedWhenPainting && !isVideoPaused && isVideoOn)
            {
                SmartDispatcher.Dispatch(() => { 
                    renderCanvas.ClearCameraPause(); 
                    renderCanvas.SetCameraVisibility(); 
                });
            }
            SmartDispatcher.Dispatch(() => {  
                // WriteableBitmap changes show on screen only after Invalidate, so the finished
                // stroke is pushed to the display here.
                engine.CanvasImage.Invalidate();
            });
        }

        bool isVideoPaused = false;
        bool isVideoOn = false;

        void videoOptions_PauseClicked()
        {
            HideVideoOptions();

            // The local flags mirror the values the video panel stored in Settings.Video.
            isVideoPaused = Settings.Default.Video.IsPaused;
            isVideoOn = Settings.Default.Video.IsVideoOn;

            // The frame capture runs on a thread-pool thread and only the canvas display changes
            // are dispatched. The engine flag is set after the frozen image is handed over.
            ThreadPool.QueueUserWorkItem((objectState) =>
            {
                if (isVideoPaused)
                {
                    int[] result = camera.CaptureLatestFrame();
                    Array.Copy(result, cameraPaused.Pixels, result.Length);
                    engine.SetPausedVideoImage(cameraPaused.Pixels);

                    SmartDispatcher.Dispatch(() =>
                    {
                        renderCanvas.SetCameraPause(cameraPaused);
                        // Paused with the video off shows the still frame and keeps the live feed
                        // hidden.
                        if (!isVideoOn)
                            renderCanvas.ClearCameraVisibility();
                    });
                }
                else
                {
                    SmartDispatcher.Dispatch(() => { 
                        renderCanvas.ClearCameraPause(); 
                        renderCanvas.SetCameraVisibility(); 
                    });

                }

                engine.IsVideoPaused = isVideoPaused;
            });

        }

        void videoOptions_VideoClicked()
        {
            HideVideoOptions();

            isVideoOn = Settings.Default.Video.IsVideoOn;
            isVideoPaused = Settings.Default.Video.IsPaused;

            // Turning video on or off always clears the still frame from the display, while the
            // engine still receives the stored pause flag.
            if (isVideoOn)
            {
                SmartDispatcher.Dispatch(() => { 
                    renderCanvas.SetCameraVisibility(); 
                    renderCanvas.ClearCameraPause();
                });
            }
            else
            {
                SmartDispatcher.Dispatch(() => { 
                    renderCanvas.ClearCameraVisibility(); 
                    renderCanvas.ClearCameraPause(); 
                });
            }

            engine.IsVideoPaused = isVideoPaused;
        }

        void videoOptions_FlipClicked()
        {
            HideVideoOptions();

            camera.FlipCamera();
        }

        void undoControl_UndoClicked()
        {
            // The current pixels are passed in and the returned array, if any, becomes the canvas;
            // null means there is nothing to undo.
            int[] result = Settings.Default.Undo.DoUndo(engine.CanvasImage.Pixels);
            if (result != null)
                engine.SetImage(result);
        }

        void undoControl_RedoClicked()
        {
            int[] result = Settings.Default.Undo.DoRedo(engine.CanvasImage.Pixels);
            if (result != null)
                engine.SetImage(result);
        }

        void brushEffects_ShowCompleted()
        {
            // The effects panel gets the camera and render size only once its show animation is
            // complete, and loses the camera again when hidden.
            brushEffects.SetCamera(camera, renderSize);
        }

        void brushEffects_HideCompleted()
        {
            brushEffects.ClearCamera();
            // Each HideCompleted handler removes itself because HideActiveWindow subscribes it
            // anew on every hide; otherwise handlers would pile up across hides.
            brushEffects.HideCompleted -= brushEffects_HideCompleted;
            ApplicationBar.IsVisible = true;
        }

        void brushEffects_PreviewClicked()
        {
            HideActiveWindow();
        }

        void brushOptions_HideCompleted()
        {
            brushOptions.HideCompleted -= brushOptions_HideCompleted;
            ApplicationBar.IsVisible = true;
        }

        void HideVideoOptions()
        {
            // Subscribed per hide and removed in videoOptions_HideCompleted, like the other
            // panels.
            videoOptions.HideCompleted += videoOptions_HideCompleted;
            videoOptions.Hide();
        }

        void videoOptions_HideCompleted()
        {
            videoOptions.HideCompleted -= videoOptions_HideCompleted;
            ApplicationBar.IsVisible = true;
        }

        void undoControl_HideCompleted()
        {
            undoControl.HideCompleted -= undoControl_HideCompleted;
            ApplicationBar.IsVisible = true;
        }

        private void AppBar_Options_Clicked(object sender, EventArgs e)
        {
            // The application bar is hidden while a panel is open and shown again by that panel's
            // HideCompleted handler.
            ApplicationBar.IsVisible = false;
            brushOptions.Show();
        }

        void AppBar_Effects_Clicked(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            brushEffects.Show();
        }

        void AppBar_Video_Clicked(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            videoOptions.Show();
        }

        void AppBar_Undo_Clicked(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            undoControl.Show();
        }

        void AppBar_About_Clicked(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/About.xaml", UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        bool isChoosingPhoto;
        PhotoChooserTask photoPicker = null;

        void AppBar_InserPhoto_Clicked(object sender, EventArgs e)
        {
            photoPicker.ShowCamera = true;
            photoPicker.Show();
        }

        void photoPicker_Completed(object sender, PhotoResult e)
        {
            // Cancelled or failed picks leave the current canvas and engine untouched.
            if (e.TaskResult == TaskResult.OK)
            {
                // Set before the page is navigated back to, so OnNavigatedTo keeps this photo
                // instead of loading the saved canvas.
                isChoosingPhoto = true;
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(e.ChosenPhoto);

                WriteableBitmap correctBmp = new WriteableBitmap(bitmap);
                using (MemoryStream ms = new MemoryStream())
                {
                    // Re-encoding at renderSize and reloading the stream gives a bitmap scaled to
                    // 640 by 480, the size the paint engine works with.
                    correctBmp.SaveJpeg(ms, (int)renderSize.X, (int)renderSize.Y, 0, 100);
                    ms.Seek(0, SeekOrigin.Begin);
                    correctBmp.SetSource(ms);
                }

                // A new engine is created around the photo, replacing the previous engine and its
                // canvas.
                engine = new PaintEngine(renderSize);
                engine.CanvasImage = correctBmp;
                renderCanvas.SetCanvas(engine.CanvasImage);
            }
        }

        void AppBar_ClearCanvas_Clicked(object sender, EventArgs e)
        {
            // Updates the primary tile with an empty StandardTileData before the confirmation is
            // shown.
            ResetTile();

            var result = MessageBox.Show(AppResources.ClearCanvasBody, AppResources.ClearCanvasTitle, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                engine.ClearCanvas();
            }
        }

        private void ResetTile()
        {
            ShellTile ActiveTile = ShellTile.ActiveTiles.First();
            if (ActiveTile != null)
            {
                StandardTileData NewTileData = new StandardTileData();
                ActiveTile.Update(NewTileData);
            }
        }

        ProgressIndicator progressIndicator;
        DispatcherTimer progressTimer;
        int progressTimerCount;

        void AppBar_SaveToPhone_Clicked(object sender, EventArgs e)
        {
            // LimitFunctionality returns true and shows its own message when the trial blocks
            // saving.
            if (!LimitFunctionality())
            {
                if (!isCanvasLoaded)
                {
                    canvas = LoadCanvasFromContent();
                    isCanvasLoaded = true;
                }

                // Apps can only query the shared progress indicator.
                progressIndicator = SystemTray.ProgressIndicator;
                if (progressIndicator == null)
                {
                    progressIndicator = new ProgressIndicator();
                    SystemTray.SetProgressIndicator(this, progressIndicator);
                }

                progressIndicator.Text = AppResources.PhotoSaving;
                progressIndicator.IsIndeterminate = true;
                progressIndicator.IsVisible = true;

                // Counter 0 marks the first tick; progressTimer_Tick uses it to show the done text
                // and then hide the indicator.
                progressTimerCount = 0;
                progressTimer = new DispatcherTimer();
                progressTimer.Interval = new TimeSpan(0, 0, 3);
                progressTimer.Tick += new EventHandler(progressTimer_Tick);
                progressTimer.Start();

                Image image = new Image();
                image.Source = engine.CanvasImage; 

                // Like CreateTileImage, the canvas is rendered onto the shared blank bitmap
                // through an Image before encoding.
                canvas.Render(image, null);
                canvas.Invalidate();
                using (MemoryStream ms = new MemoryStream())
                {
                    // Encodes at 640 by 480, quality 100, rewinds the stream so SavePicture reads
                    // from the start, then adds it to the phone's media library.
                    canvas.SaveJpeg(ms, (int)renderSize.X, (int)renderSize.Y, 0, 100);
                    ms.Seek(0, SeekOrigin.Begin);
                    MediaLibrary library = new MediaLibrary();
                    Picture pic = library.SavePicture("Composite.jpg", ms);
                    if (pic != null)
                    {
                        // Marking a successful save lets LimitFunctionality block further saves
                        // while in trial mode.
                        Settings.Default.TrialMode.IsImageSaved = true;
                        TrialMode stuff = Settings.Default.TrialMode;
                        Settings.Default.TrialMode = stuff;
                    }
                }
            }
        }

        /// <summary>
        /// Trace: the first tick comes after 3 seconds with count 0, so the text changes to done
        /// and the timer restarts at 1 second, then count becomes 1. The second tick, 1 second
        /// later, hides the indicator and stops the timer. Stop then Start restarts the timer so
        /// the new interval applies.
        /// </summary>
        void progressTimer_Tick(object sender, EventArgs e)
        {
            if (progressTimerCount == 0)
            {
                progressTimer.Interval = new TimeSpan(0, 0, 1);
                progressTimer.Stop();
                progressTimer.Start();
                progressIndicator.Text = AppResources.PhotoDone;
            }

            if (progressTimerCount == 1)
            {
                progressIndicator.IsVisible = false;
                progressTimer.Stop();
            }

            progressTimerCount = 1;
        }

        bool LimitFunctionality()
        {
            // Limits are only computed while no limiter is recorded; once one is set, the checks
            // are skipped and the switch blocks at once.
            if (string.IsNullOrEmpty(Settings.Default.TrialMode.Limiter))
            {
                if (Settings.Default.TrialMode.IsTrialMode)
                {
                    if (Settings.Default.TrialMode.FirstRunDate != null)
                    {
                        // Example: first run on day 1; on day 32, day 1 plus 30 days is earlier
                        // than now, so the time limiter is set.
                        if (((DateTime)Settings.Default.TrialMode.FirstRunDate).AddDays(30).CompareTo(DateTime.Now) == -1)
                        {
                            Settings.Default.TrialMode.Limiter = "Time";
                        }
                    }
                }

                // Checked after the time rule, so a trial user with a saved image gets the saving
                // limiter even when the time limit has also passed.
                if (Settings.Default.TrialMode.IsTrialMode && Settings.Default.TrialMode.IsImageSaved)
                {
                    Settings.Default.TrialMode.Limiter = "Saving";
                }
            }

            // Any limiter value other than the two known strings, including none, allows the
            // action.
            switch (Settings.Default.TrialMode.Limiter)
            {
                case "Time":
                    MessageBox.Show("You have exceeded your trial limit of 30 days. Please purchase to unlock full functionality.");
                    return true;
                case "Saving":
                    MessageBox.Show("You have exceeded your alloted (1) save. Please purchase to unlock full functionality.");
                    return true;
                default:
                    return false;
            }
        }

        bool isShowingMarketplace;
        void AppBar_Buy_Clicked(object sender, EventArgs e)
        {
            // The flag stops a repeated tap from showing the store page again while Show is still
            // running; any exception from Show is ignored and the flag is reset.
            if (!isShowingMarketplace)
            {
                isShowingMarketplace = true;
                try
                {
                    marketplaceTask.Show();
                }
                catch (Exception)
                {
                }
                isShowingMarketplace = false;
            }
        }

        void ShowNotImplemented()
        {
            MessageBox.Show("This feature is not yet implemented");
        }

        BrushOptions brushOptions;
        BrushEffects brushEffects;
        VideoOptions videoOptions;
        Undo undoControl;
        MarketplaceDetailTask marketplaceTask;

        /// <summary>
        /// Static because the static Show/Hide methods update it; it holds the panel that touches
        /// and the back key close.
        /// </summary>
        static FrameworkElement activeWindow;
        bool isInitialized;
        PaintEngine engine;
        CameraService camera;

        Point renderSize;
        /// <summary>
        /// Page size from MainPage_Loaded, compared with the open panel's size in
        /// renderCanvas_PaintStarted.
        /// </summary>
        static int thisWidth;
        static int thisHeight;
        static int activeWindowWidth;
        static int activeWindowHeight;
    }
}
