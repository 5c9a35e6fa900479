using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace DaldeZo.Controllers
{
    /// <summary>
    /// Serves the page that hosts the single-page front end, for / and every client-side route.
    /// </summary>
    public class HomeController : Controller
    {
        private readonly IHostingEnvironment _env;

        public HomeController(IHostingEnvironment env)
        {
            _env = env;
        }

        public IActionResult Index()
        {
            return PhysicalFile(Path.Combine(_env.WebRootPath, "index.html"), "text/html; charset=utf-8");
        }

        public IActionResult Error()
        {
            return Content("Wystąpił błąd podczas obsługi żądania.");
        }
    }
}
