namespace VisualizationExtensions.WebController.Tasks
{
    /// <summary>
    /// Task, that sends to all web clients, that the song play has been paused/played.
    /// </summary>
    internal class PlayPauseSongTask : IWebTask
    {
        private IValneVelHub client = null;
        private bool force = false;

        /// <summary>
        /// Client and force are captured when the task is queued and passed unchanged to the
        /// provider when it runs.
        /// </summary>
        public PlayPauseSongTask(IValneVelHub client, bool force)
        {
            this.client = client;
            this.force = force;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.PlayPauseSong(client, force);
        }
    }
}
