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
            config.Routes.MapHttpRoute(
                name: "Signer",
                routeTemplate: "api/{controller}/{action}"
            );
            config.EnableCors();
            appBuilder.UseWebApi(config);
        }
    }
}
