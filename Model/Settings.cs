/*
 * Application-wide state held in one lazily created instance: the current shop, whether output is
 * enabled, forced and preview day splits, the last day and fade progress. CurrentShop,
 * OutputEnabled, ForcedOutput, AutoPreview and LastDay raise PropertyChanged on set, so bound
 * views follow their changes. oldAutoPreview, ForceStartTime, LastShopPath and Fader are plain
 * properties with no notification.
 */
using System;
using GalaSoft.MvvmLight;
using LogHandler;
using ACNHandler;

namespace Model
{
    public sealed class Settings : ObservableObject
    {

        private static volatile Settings instance = null;
        private static object lockInstance = new object();
        public static Settings Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                // The volatile field makes the finished instance visible to other threads.
                if (instance == null)
                {
                    lock (lockInstance)
                    {
                        if (instance == null)
                            instance = new Settings();
                    }
                }
                return instance;
            }
        }

        private Shop currentShop = new Shop();
        public Shop CurrentShop
        {
            get
            {
                return currentShop;
            }
            set
            {
                currentShop = value;
                RaisePropertyChanged("CurrentShop");
            }
        }

        private bool outputEnabled = true;
        public bool OutputEnabled
        {
            get
            {
                return outputEnabled;
            }
            set
            {
                outputEnabled = value;
                RaisePropertyChanged("OutputEnabled");
            }
        }

        private DaySplit forcedOutput = null;
        public DaySplit ForcedOutput
        {
            get
            {
                return forcedOutput;
            }
            set
            {
                // The start time is stamped only when a split is forced; setting null leaves the
                // previous ForceStartTime in place.
                if (value != null)
                    this.ForceStartTime = DateTime.Now;
                forcedOutput = value;
                RaisePropertyChanged("ForcedOutput");
            }
        }

        public DaySplit oldAutoPreview { get; set; }
        private DaySplit autoPreview = null;
        public DaySplit AutoPreview
        {
            get
            {
                return autoPreview;
            }
            set
            {
                autoPreview = value;
                RaisePropertyChanged("AutoPreview");
            }
        }

        public DateTime ForceStartTime { get; set; }

        private iDay lastDay = null;
        public iDay LastDay
        {
            get
            {
                return lastDay;
            }
            set
            {
                lastDay = value;
                RaisePropertyChanged("LastDay");
            }
        }

        public LastShopPath LastShopPath { get; set; }

        public FadeClass Fader { get; set; }

        /// <summary>
        /// Private, so code outside the class obtains the object through Instance; LastShopPath and
        /// Fader are created here so they are non-null from the start.
        /// </summary>
        private Settings()
        {
            this.LastShopPath = new LastShopPath();
            Fader = new FadeClass();
        }
    }

    /// <summary>
    /// Plain fade state with no change notification: whether a fade is running, when it began and
    /// the day it fades from.
    /// </summary>
    public class FadeClass
    {
        public Boolean Fading { get; set; }
        public DateTime FadeStartTime { get; set; }
        public iDay FadeFromDay { get; set; }
        public FadeClass()
        {
        }
    }
}
