namespace VisualizationExtensions.WebController.Tasks
{
    /// <summary>
    /// Task, which broadcasts asynchronously to all web clients that the song position has been updated.
    /// </summary>
    internal class HandleSongPositionUpdatedTask : IWebTask
    {
        /// <summary>
        /// Carries no data; the shared provider supplies the position when the task runs.
        /// </summary>
        public void ExecuteTask()
        {
            WebInfoProvider.Instance.HandleSongPositionUpdated();
        }
    }
}
