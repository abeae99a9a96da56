/*
 * Snapshot of player state: a playing flag, an integer repeat state and a shuffle flag.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlayerStateModel
    {
        public bool IsPlaying { get; set; }
        public int RepeatState { get; set; }
        public bool IsShuffleActive { get; set; }
    }
}
