/*
 * StateGrid that runs configurable player actions while something is dragged over it and when
 * something is dropped on it. A DispatcherTimer implements the drag-over delay: a report of a
 * moved pointer restarts the timer, and if it ticks with the pointer still in place,
 * DragOverAction runs. A delay of zero skips the timer and runs the action on the first hit only.
 * A drop stops the timer and runs DropAction.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Threading;

namespace VisualizationExtensions
{
    public class DropPanel : StateGrid
    {
        public static readonly DependencyProperty DragOverActionProperty =
            DependencyProperty.RegisterAttached(
                "DragOverAction",
                typeof(PlayerActionType),
                typeof(DropPanel),
                new FrameworkPropertyMetadata(
                    PlayerActionType.None));

        /// <summary>
        /// Seconds the pointer has to rest before DragOverAction runs. The default is 0.7, and each
        /// change updates the timer interval at once.
        /// </summary>
        public static readonly DependencyProperty DragOverActionDelayProperty =
            DependencyProperty.RegisterAttached(
                "DragOverActionDelay",
                typeof(double),
                typeof(DropPanel),
                new UIPropertyMetadata(
                    0.7,
                    new PropertyChangedCallback(OnDragOverActionDelayChanged)));

        public static readonly DependencyProperty DropActionProperty =
            DependencyProperty.RegisterAttached(
                "DropAction",
                typeof(PlayerActionType),
                typeof(DropPanel),
                new FrameworkPropertyMetadata(
                    PlayerActionType.None));

        public PlayerActionType DragOverAction
        {
            get { return (PlayerActionType)GetValue(DragOverActionProperty); }
            set { SetValue(DragOverActionProperty, value); }
        }

        public double DragOverActionDelay
        {
            get { return (double)GetValue(DragOverActionDelayProperty); }
            set { SetValue(DragOverActionDelayProperty, value); }
        }

        public PlayerActionType DropAction
        {
            get { return (PlayerActionType)GetValue(DropActionProperty); }
            set { SetValue(DropActionProperty, value); }
        }

        private static void OnDragOverActionDelayChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DropPanel dropPanel = target as DropPanel;
            if (dropPanel != null)
            {
                dropPanel.dragOverActionTimer.Interval = TimeSpan.FromSeconds((double)e.NewValue);
            }
        }

        private DispatcherTimer dragOverActionTimer = new DispatcherTimer();
        private Point lastDragOverPosition = default(Point);

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized(e);
            // The delay is applied here as well, because the change callback does not run while
            // the property keeps its default.
            dragOverActionTimer.Interval = TimeSpan.FromSeconds(DragOverActionDelay);
            dragOverActionTimer.Stop();
            dragOverActionTimer.Tick += new EventHandler(dragOverActionTimer_Tick);
        }
        int count = 0;
        /// <summary>
        /// True when the pointer is less than one unit from the last recorded position on both
        /// axes. From (10,10), the point (10.5,10.9) counts as in place, but (11,10) does not.
        /// </summary>
        private bool IsMouseInRange(Point newPoint)
        {
            if (Math.Abs(newPoint.X - lastDragOverPosition.X) < 1 && Math.Abs(newPoint.Y - lastDragOverPosition.Y) < 1)
            {
                return true;
            }
            return false;
        }

        private void dragOverActionTimer_Tick( object sender, EventArgs e )
        {
            // One-shot: stopping first means each restart leads to at most one run of the action.
            dragOverActionTimer.Stop();

            Point currentPoint = Mouse.GetPosition(this);
            if (IsMouseInRange(currentPoint))
            {
                PlayerAction action = PlayerActionManager.Instance.GetAction(DragOverAction);
                action.Execute(this);
            }
        }
        public void ExecuteDragOverAction(bool firstHit)
        {
            if (DragOverAction != PlayerActionType.None)
            {
                // With a zero delay the action runs immediately, but only on the first hit, so
                // repeated drag-over reports do not run it again.
                if (DragOverActionDelay == 0)
                {
                    if (firstHit)
                    {
                        PlayerAction action = PlayerActionManager.Instance.GetAction(DragOverAction);
                        action.Execute(this);
                    }
                }
                else
                {
                    Point currentPoint = Mouse.GetPosition(this);
                    // The timer restarts on the first hit or after the pointer has moved by at
                    // least one unit. Example with a 0.7 s delay: entering at (10,10) starts it,
                    // moving to (15,10) restarts it, and resting there for 0.7 s lets the tick run
                    // the action.
                    if (firstHit || (!firstHit && !IsMouseInRange(currentPoint)))
                    {
                        count++;
                        lastDragOverPosition = currentPoint;

                        dragOverActionTimer.Stop();
                        dragOverActionTimer.Start();
                    }
                }
            }
        }

        public void ExecuteDropAction()
        {
            // Stopping the timer first keeps a pending drag-over action from running after the
            // drop.
            dragOverActionTimer.Stop();
            if (DropAction != PlayerActionType.None)
            {
                PlayerAction action = PlayerActionManager.Instance.GetAction(DropAction);
                action.Execute(this);
            }
        }

        /// <summary>
        /// Every component is accepted for dropping.
        /// </summary>
        public override bool AcceptsDropComponent(VisualComponent component)
        {
            return true;
        }
    }
}
