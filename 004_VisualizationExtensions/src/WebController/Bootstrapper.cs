/*
 * Configures the Nancy web host: files under the WebController folder are served as static
 * content, and views are looked up under WebController/Views. At startup the Razor view engine is
 * resolved from the container and logged before the view location rule is added.
 */
using LookupExtensions;
using Microsoft.Owin.Builder;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Owin;
using Nancy.TinyIoc;
using Nancy.ViewEngines.Razor;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Threading;
using VisualizationExtensions.WebController;

namespace VisualizationExtensions.WebController
{
    [ComVisible(false)]
    public class Bootstrapper : DefaultNancyBootstrapper
    {
        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder
                .AddDirectory("WebController", @"WebController"));
            // The base call comes after the added directory, so Nancy's default conventions are
            // kept alongside it.
            base.ConfigureConventions(nancyConventions);
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            Log.Info("Nancy Bootstrapper ApplicationStartup");
            try
            {
                // If resolving the Razor engine throws, control jumps to the catch and the view
                // location rule below is never added.
                var razorViewEngine = container.Resolve<RazorViewEngine>();
                Log.Info(razorViewEngine.ToString());
                Conventions.ViewLocationConventions.Add((viewName, model, context) =>
                {
                    // For example, a view named "Index" is looked for at
                    // "WebController/Views/Index".
                    return string.Concat("WebController/Views/", viewName);

                });
            }
            catch (Exception e)
            {
                // Only the message is logged and startup carries on, so a failure here does not
                // stop the host.
                Log.Error(e.Message);
            }
        }

    }
}
