namespace VisualizationExtensions.WebController.Tasks
{
    /// <summary>
    /// Task, which broadcasts asynchronously to all web clients that the song info has been updated.
    /// </summary>
    internal class HandleSongInfoUpdatedTask : IWebTask
    {
        /// <summary>
        /// Holds no song data, so the provider decides what gets broadcast.
        /// </summary>
        public void ExecuteTask()
        {
            WebInfoProvider.Instance.HandleSongInfoUpdated();
        }
    }
}
