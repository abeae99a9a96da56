using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace VisualizationExtensions
{
    /// <summary>
    /// Plays a presentation: Start shows the first element at once; each element stays for the
    /// presentation's ShowTime (a media element with ShowFullLength until HandleMediaFinished, and
    /// any element ends early when its media finishes), then nothing is shown for Interval before
    /// the next element in list order, after the last the first again. With no Interval the next
    /// element follows directly, and with no elements the player looks again after Interval (at
    /// least a second). OnStateChanged fires whenever ActivePresentationElement changes, on the
    /// thread that called Start (the window's, through its synchronization context), so the
    /// handlers may touch the window.
    /// </summary>
    [ComVisible(false)]
    public class PresentationPlayer
    {
        private static readonly TimeSpan cEmptyRetryTime = TimeSpan.FromSeconds(1);

        private readonly object stateLock = new object();
        private Presentation presentation;
        private PresentationElement activePresentationElement;
        private bool running;
        private int nextIndex;
        private int timerGeneration;
        private Timer timer;
        private SynchronizationContext synchronizationContext;

        public event EventHandler OnStateChanged;

        /// <summary>Replacing the presentation restarts the order at its first element.</summary>
        public Presentation Presentation
        {
            get { return presentation; }
            set
            {
                lock (stateLock)
                {
                    presentation = value;
                    nextIndex = 0;
                }
            }
        }

        public PresentationElement ActivePresentationElement
        {
            get { return activePresentationElement; }
        }

        public void Start()
        {
            lock (stateLock)
            {
                if (running)
                    return;
                running = true;
                nextIndex = 0;
                synchronizationContext = SynchronizationContext.Current ?? CreateDispatcherContext();
                ShowNextElement();
                if (activePresentationElement == null)
                    return;
            }
            RaiseStateChanged();
        }

        public void Stop()
        {
            bool changed;
            lock (stateLock)
            {
                running = false;
                SetTimer(null);
                changed = activePresentationElement != null;
                activePresentationElement = null;
            }
            if (changed)
                RaiseStateChanged();
        }

        /// <summary>The media of the active element has ended: the element ends now.</summary>
        public void HandleMediaFinished()
        {
            lock (stateLock)
            {
                if (!running || activePresentationElement == null)
                    return;
                EndElement();
            }
            RaiseStateChanged();
        }

        private void TimerElapsed(int generation)
        {
            lock (stateLock)
            {
                // A tick from a timer replaced or stopped since it was posted is dropped.
                if (!running || generation != timerGeneration)
                    return;
                if (activePresentationElement != null)
                    EndElement();
                else
                    ShowNextElement();
            }
            RaiseStateChanged();
        }

        private void EndElement()
        {
            TimeSpan interval = presentation == null ? TimeSpan.Zero : presentation.Interval;
            if (interval > TimeSpan.Zero)
            {
                activePresentationElement = null;
                SetTimer(interval);
            }
            else
            {
                ShowNextElement();
            }
        }

        private void ShowNextElement()
        {
            if (presentation == null || presentation.ElementList.Count == 0)
            {
                activePresentationElement = null;
                SetTimer(presentation != null && presentation.Interval > cEmptyRetryTime ? presentation.Interval : cEmptyRetryTime);
                return;
            }
            if (nextIndex >= presentation.ElementList.Count)
                nextIndex = 0;
            activePresentationElement = presentation.ElementList[nextIndex];
            nextIndex++;
            SetTimer(activePresentationElement.ShowFullLength ? (TimeSpan?)null : presentation.ShowTime);
        }

        /// <summary>Replaces the pending timer by one due after dueTime, or by none.</summary>
        private void SetTimer(TimeSpan? dueTime)
        {
            timerGeneration++;
            if (timer != null)
                timer.Dispose();
            timer = null;
            if (!dueTime.HasValue)
                return;
            int generation = timerGeneration;
            SynchronizationContext context = synchronizationContext;
            timer = new Timer(state => context.Post(x => TimerElapsed(generation), null),
                null, dueTime.Value < TimeSpan.Zero ? TimeSpan.Zero : dueTime.Value, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// A host calling in through COM may leave no context on its thread; the thread's WPF
        /// dispatcher is used then. Kept apart so WPF is only loaded when it is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SynchronizationContext CreateDispatcherContext()
        {
            return new System.Windows.Threading.DispatcherSynchronizationContext();
        }

        private void RaiseStateChanged()
        {
            EventHandler handler = OnStateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
