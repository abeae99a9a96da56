/*
 * OWIN entry point that adds SignalR to the pipeline first, then hands requests to Nancy using the
 * custom Bootstrapper.
 */
using Microsoft.Owin;
using Nancy.Owin;
using Owin;

namespace VisualizationExtensions.WebController
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
            app.UseNancy(options => options.Bootstrapper = new Bootstrapper());
        }
    }
}
