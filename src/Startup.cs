/*
 * Sets up the web application in the two phases the host calls in order: ConfigureServices
 * registers cookie authentication, MVC and two singletons, then Configure builds the pipeline of
 * error handling, webpack dev middleware in development, authentication, static files and MVC
 * routes, and adds daily file logging.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Authentication;
using Microsoft.AspNetCore.SpaServices.Webpack;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using Microsoft.Net.Http.Headers;
using FirebirdSql.Data.FirebirdClient;
using Novell.Directory.Ldap;
using DaldeZo.Wspolne;
using System.Net.Mail;

using Microsoft.AspNetCore.Mvc;
namespace DaldeZo
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {

            // The default scheme and the cookie handler share one name; if they differ,
            // authenticate and challenge calls find no default handler.
            services.AddAuthentication("DaldeZo").AddCookie("DaldeZo",options =>
            {
                options.AccessDeniedPath = new PathString("/Account/Forbidden");
                options.Cookie = new CookieBuilder
                {
                    HttpOnly = true,
                    Name = ".ValriNix.DaldeZo.Cookie",
                    Path = "/",
                    SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax,
                    SecurePolicy = CookieSecurePolicy.SameAsRequest
                    
                };
                options.Events = new CookieAuthenticationEvents
                {
                    OnSignedIn = context => { return Task.CompletedTask;},
                    OnSigningOut = context => {return Task.CompletedTask;},
                    OnValidatePrincipal = context => {return Task.CompletedTask;}
                };
                // Sliding expiration renews the 20 minutes once past half of them: signed in at
                // minute 0, a request at minute 12 moves expiry to minute 32.
                options.ExpireTimeSpan = TimeSpan.FromMinutes(20);
                options.LoginPath = new PathString("/Account/Login");
                options.LogoutPath = new PathString("/Account/Logout");
                // Login redirects carry the original path in a query parameter named RequestPath
                // rather than ReturnUrl, so the login action must read that name.
                options.ReturnUrlParameter = "RequestPath";
                options.SlidingExpiration = true;
            });
            services.AddMvc();
            // One instance serves all requests for the application's lifetime.
            services.AddSingleton<DaldeZo.Repositories.IUserRepository, DaldeZo.Repositories.UserRepository>();
            services.AddSingleton(Configuration);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();

                app.UseWebpackDevMiddleware(new WebpackDevMiddlewareOptions
                {
                    HotModuleReplacement = true
                });
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
            }

            var provider = new FileExtensionContentTypeProvider();
            // The static file middleware skips files whose extension has no mapping, so this entry
            // makes .7z files servable with this type.
            provider.Mappings[".7z"] = "application/x-7z-compressed";
            // Placed before static files and MVC so controllers see the cookie principal.
            app.UseAuthentication();

            app.UseStaticFiles(new StaticFileOptions
            {
                ContentTypeProvider = provider
            });



            app.UseMvc(routes =>
            {
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Home}/{action=Index}/{id?}");

                // Extensionless paths that match no route get Home/Index, so client-side routes
                // load the same page.
                routes.MapSpaFallbackRoute(
                    name: "spa-fallback",
                    defaults: new { controller = "Home", action = "Index" });
            });
            

            // Writes Information and above under Logs, one file per {Date}.
            loggerFactory.AddFile("Logs/DaldeZo-{Date}.txt", LogLevel.Information);
        }        
    }
}
