/*
 * Turns a ControlAction into a player command. Transport and playlist-option actions are looked up
 * by PlayerActionType from the PlayerActionManager singleton and executed with this task as the
 * sender and null as the extra argument, while Reposition writes the stored position straight into
 * PlayerInfo's Progress.
 */
using System;

namespace VisualizationExtensions.WebController.Tasks
{
    internal class ControlActionTask : IWebTask
    {
        private ControlAction _action;
        private double _newPosition;

        /// <summary>
        /// Used for actions that need no position; _newPosition stays at its default of 0.0.
        /// </summary>
        public ControlActionTask(ControlAction action)
        {
            _action = action;
        }

        /// <summary>
        /// Used for Reposition; the position is stored as given, with no range check here.
        /// </summary>
        public ControlActionTask(ControlAction action, double newPosition)
        {
            _action = action;
            _newPosition = newPosition;
        }

        public void ExecuteTask()
        {
            switch (_action)
            {
                case ControlAction.PlayPause:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.ControlPlayPause), null);
                    break;

                case ControlAction.NextTrack:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.ControlNext), null);
                    break;

                case ControlAction.PrevTrack:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.ControlPrev), null);
                    break;

                case ControlAction.SkipNext:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.ControlSkipNext), null);
                    break;

                case ControlAction.ShuffleToggle:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.PlaylistOptionsShuffleToggle), null);
                    break;

                case ControlAction.RepeatToggle:
                    PlayerActionManager.Instance.ExecuteAction(this, PlayerActionManager.Instance.GetAction(PlayerActionType.PlaylistOptionsRepeatState), null);
                    break;

                // Only this case reads _newPosition, so a task built with the one-argument
                // constructor would set Progress to 0.0.
                case ControlAction.Reposition:
                    PlayerInfo.Instance.Progress = _newPosition;
                    break;
            }
        }
    }
}
