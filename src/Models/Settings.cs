/*
 * Keeps the app's persisted options in IsolatedStorageSettings.ApplicationSettings, mostly through
 * the shared Default instance. Each property getter loads its value on first read, falls back to a
 * built-in default, and caches the result. Each setter writes through AddOrUpdateValue and then
 * calls Save, which flushes the whole store. Undo is the exception and lives only in memory.
 * Reads, writes, clears and saves all take the same lock.
 */
using System;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Composite.Models
{
    public class Settings
    {
        #region KeyNames
        
        /// <summary>
        /// These are the storage keys; renaming one leaves values saved under the old name unread.
        /// </summary>
        private const string brushKeyName = "brush";
        private const string effectsKeyName = "effects";
        private const string trialKeyName = "trial";
        private const string guideKeyName = "guide";
        private const string videoKeyName = "video";
        
        #endregion
        
        #region Properties

        private BrushOptions brush;
        public BrushOptions Brush
        {
            // The default object is built whenever the cache is empty, even if a stored value
            // exists. A default is not written to storage until the setter runs.
            get { return brush ?? (brush = GetValueOrDefault<BrushOptions>(brushKeyName, DefaultBrush())); }
            set
            {
                // Save runs when AddOrUpdateValue reports a change, or when the cached instance
                // comes back, since its fields may have been edited.
                if (AddOrUpdateValue(brushKeyName, value) || value == brush)
                {
                    brush = value;
                    Save();
                }
            }
        }
        
        private BrushEffects effects;
        public BrushEffects Effects
        {
            get { return effects ?? (effects = GetValueOrDefault<BrushEffects>(effectsKeyName, DefaultEffects())); }
            set
            {
                // The save rule is the same as for Brush.
                if (AddOrUpdateValue(effectsKeyName, value) || value == effects)
                {
                    effects = value;
                    Save();
                }
            }
        }
        
        private Video video;
        public Video Video
        {
            get { return video ?? (video = GetValueOrDefault<Video>(videoKeyName, DefaultVideo())); }
            set
            {
                // These setters always save, whether the stored value changed or not.
                AddOrUpdateValue(videoKeyName, value);
                video = value;
                Save();
            }
        }
        
        private TrialMode trialMode;
        public TrialMode TrialMode
        {
            get { return trialMode ?? (trialMode = GetValueOrDefault<TrialMode>(trialKeyName, DefaultTrialMode())); }
            set
            {
                AddOrUpdateValue(trialKeyName, value);
                trialMode = value;
                Save();
            }
        }
        
        private Guide guide;
        public Guide Guide
        {
            get { return guide ?? (guide = GetValueOrDefault<Guide>(guideKeyName, DefaultGuide())); }
            set
            {
                AddOrUpdateValue(guideKeyName, value);
                guide = value;
                Save();
            }
        }
        
        private Undo undo;
        public Undo Undo
        {
            // Undo is not persisted. It is held only in this instance and is new for each Settings
            // object.
            get { return undo; }
            set
            {
                if (undo == value)
                    return;

                undo = value;
            }
        }
        
        #endregion

        #region Storage

        private IsolatedStorageSettings settings;

        private object threadLock = new object();
        #endregion

        #region Singleton Pattern

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The instance is created when the type initializes. A separately constructed Settings
        /// uses the same storage but keeps its own caches.
        /// </summary>
        private static readonly Settings defaultInstance = new Settings();

        #endregion

        #region Constructors  

        public Settings()
        {
            settings = IsolatedStorageSettings.ApplicationSettings;
            Undo = new Undo();
        }

        #endregion

        #region Storage Members

        /// <summary>
        /// Only the store is cleared. Cached property objects keep returning their old values, and
        /// nothing is saved until Save runs.
        /// </summary>
        public bool Wipe()
        {
            bool result = false;
            lock (threadLock)
            {
                settings.Clear();
                result = true;
            }
            return result;
        }

        public bool AddOrUpdateValue(string key, object value)
        {
            bool valueChanged = false;

            // if new value is different, store it; otherwise return
            lock (threadLock)
            {
                if (settings.Contains(key))
                {
                    // This compares references on object. The same instance counts as unchanged,
                    // while any other instance counts as changed even with equal content. So does
                    // any freshly boxed number: storing the int 5 twice boxes two objects and
                    // reports a change both times.
                    if (settings[key] != value)
                    {
                        settings[key] = value;
                        valueChanged = true;
                    }
                }
                else
                {
                    settings.Add(key, value);
                    valueChanged = true;
                }

                return valueChanged;
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T value;
            // Reads share threadLock with writes, so a read cannot interleave with
            // AddOrUpdateValue or Wipe.
            lock (threadLock)
            {
                if (settings.Contains(key))
                {
                    // The cast throws if the stored object is not a T; in that case the default is
                    // not used.
                    value = (T)settings[key];
                }
                else
                {
                    value = defaultValue;
                }
                return value;
            }
        }

        public void Save()
        {
            try
            {
                // Any exception from saving is caught and written to debug output, so callers get
                // no sign that the store was not flushed.
                lock (threadLock)
                    settings.Save();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception while saving configuration: {0}", ex);
            }
        }
        #endregion

        #region Defaults
        
        private BrushOptions DefaultBrush()
        {
            return new BrushOptions
                       {
                           Shape = BrushShape.Circle,
                           IsThicknessBasedOnSpeed = false,
                           Size = 0.5,
                           Blur = 0.5,
                           Opacity = 0.5,
                           IsPausedWhenPainting = false,
                           RandomMotion = 0.5
                       };
        }
        
        private BrushEffects DefaultEffects()
        {
            // The colour gains are 1.0, brightness is 0 and contrast is 1.0;
            // BrushEffectsViewModel.Load maps the last two to slider midpoints of 0.5.
            return new BrushEffects
                       {
                           Red = 1.0f,
                           Green = 1.0f,
                           Blue = 1.0f,
                           Brightness = 0.0f,
                           Contrast = 1.0f
                       };
        }
        
        private TrialMode DefaultTrialMode()
        {
            return new TrialMode
                       {
                           FirstRunDate = null,
                           IsImageSaved = false
                       };
        }
        
        private Guide DefaultGuide()
        {
            return new Guide
                       {
                           IsGuideNecessary = true
                       };
        }

        private Video DefaultVideo()
        {
            return new Video
            {
                IsVideoOn = false,
                IsPaused = false,
                CameraUsed = Microsoft.Devices.CameraType.Primary
            };
        }

        #endregion
    }
}
