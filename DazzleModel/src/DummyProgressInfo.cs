/*
 * Simulates an install progress bar: Run starts a 100 ms DispatcherTimer that raises Percentage
 * from 1 by 5 per tick until it reaches 100, firing PropertyChanged so bound views update, while
 * the error and control members do nothing.
 */
using System.ComponentModel;
using System;
using System.Xml;
using System.Windows.Threading;

namespace Dazzle.Model
{
    public class DummyProgressInfo : IProgressInfo
    {
        double percentage = 0;
        DispatcherTimer timer;
        /// <summary>
        /// One shared instance, so the percentage and the timer are shared by every caller of Run.
        /// </summary>
        public static readonly DummyProgressInfo Singleton = new DummyProgressInfo();

        public void Run()
        {
            if (timer == null)
            {
                // The timer is created once, on the thread that first calls Run, and ticks through
                // that thread's dispatcher.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Tick += new EventHandler(timer_Tick);
            }

            // Restarting sets progress back to 1, so InProgress reads true again before the first
            // tick.
            percentage = 1;
            OnPropertyChanged("Percentage");
            OnPropertyChanged("InProgress");

            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            percentage += 5;
            // Starting at 1 the values go 6, 11, ... 96, then 101, which is clamped to 100 after
            // twenty ticks, about two seconds.
            if (percentage >= 100)
            {
                timer.Stop();
                percentage = 100;
                OnPropertyChanged("InProgress");
            }
            OnPropertyChanged("Percentage");
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public JobType Job
        {
            get
            {
                return JobType.Install;
            }
        }

        public double Percentage
        {
            get
            {
                return percentage;
            }
        }

        public bool InProgress
        {
            get 
            {
                return percentage < 100; 
            }
        }

        public ProgressErrorType ErrorType
        {
            get
            {
                return ProgressErrorType.None;
            }
        }

        public void CancelAllErrors()
        {
        }

        public void CancelAllErrorsStatusOnly()
        {
        }

        public void Retry()
        {
        }

        public void Cancel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void DbDumpChild(XmlElement parent, string options)
        {
        }

        public void DbDumpSelf(XmlElement self, string options)
        {
        }

    }
}
