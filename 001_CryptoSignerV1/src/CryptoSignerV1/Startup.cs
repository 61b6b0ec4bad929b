using System.Web.Http;
using System.Web.Http.Cors;
using Owin;

namespace CryptoSignerV1
{
    class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host.
            HttpConfiguration config = new HttpConfiguration();
            // There is no {id} segment, so the action name in the path selects the method.
            config.Routes.MapHttpRoute(
                name: "Signer",
                routeTemplate: "api/{controller}/{action}"
            );
            // The web pages allowed to call the API are the appSettings value CorsOrigins.
            config.EnableCors(new EnableCorsAttribute(System.Configuration.ConfigurationManager.AppSettings["CorsOrigins"], "*", "*"));
            appBuilder.UseWebApi(config);
        }
    }
}
