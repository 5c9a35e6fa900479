/*
 * Authenticates users against the uzytkownicy table in Firebird and signs them in with a cookie.
 * The POST Login reads one user row by upper-cased login and turns the name, administrator flag,
 * units and every permission column in Uprawnienia into claims. It then checks the password either
 * by an LDAP bind, when AutoryzacjaAD is 1, or by comparing it with the decoded stored password.
 * Only directory accounts get a non-empty SID, and the SID is then used to look up a role name.
 * The GET Login serves the front-end page, Logout clears the cookie and Forbidden answers 403.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Novell.Directory.Ldap;
using DaldeZo.Repositories;

namespace DaldeZo.Controllers
{
    /// <summary>
    /// Signs users in to the cookie scheme "DaldeZo" with the claims that ApiController reads.
    /// </summary>
    public class AccountController : Controller
    {
        //uprawnienia: nazwa claimu = nazwa kolumny tabeli uzytkownicy
        private static readonly string[] Uprawnienia = { "Ks", "Ks_1", "Ks_2", "Ow", "Ow_1", "Ow_2", "Ow_3", "A", "A_1", "A_2", "A_3",
            "U", "U_1", "U_2", "U_3", "U_4", "U_5", "U_6", "BS", "BS_1", "BS_2", "BS_3", "RS", "RS_1", "RS_2", "RS_3",
            "CRM", "CRM_A", "CRM_1", "CRM_2", "CRM_3", "CRM_4", "CRM_5" };

        /// <summary>
        /// Supplies the Firebird connection string, the directory account list and the decoding of
        /// stored passwords.
        /// </summary>
        private readonly IUserRepository _userRepository;
        /// <summary>
        /// Holds AD:Serwer and AD:Port, which are read only for the LDAP bind.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly IHostingEnvironment _env;

        public AccountController(IUserRepository userRepository, IConfiguration configuration, IHostingEnvironment env)
        {
            _userRepository = userRepository;
            _configuration = configuration;
            _env = env;
        }

        [HttpGet]
        public IActionResult Login()
        {
            // Serves the client page from WebRootPath instead of a server-rendered view; the
            // sign-in form on that page posts back to the POST Login.
            return PhysicalFile(Path.Combine(_env.WebRootPath, "index.html"), "text/html; charset=utf-8");
        }

        [HttpPost]
        public async Task<IActionResult> Login(string Login, string Haslo, string RequestPath)
        {
            var claims = new List<Claim>();
            string haslo, sid = "";
            bool autoryzacjaAD;
            using (FbConnection polaczenie = new FbConnection(_userRepository.DajPolaczenieFB()))
            {
                polaczenie.Open();
                // Columns 0-6 are fixed, and the permission columns follow from index 7 in the
                // same order as Uprawnienia, because they are spliced in with string.Join. Adding
                // a name to Uprawnienia therefore needs a matching column in uzytkownicy.
                FbCommand zapytanie = new FbCommand("select cast(imie as varchar(100) character set utf8), cast(nazwisko as varchar(100) character set utf8), " +
                    "cast(login as varchar(50) character set utf8), haslo, administrator, JednostkiBanku, AutoryzacjaAD, " + string.Join(", ", Uprawnienia) +
                    " from uzytkownicy where login = cast(@login as varchar(50) character set utf8)", polaczenie);
                // The stored login is matched in upper case, so "jkowal" is sent as "JKOWAL"; a
                // null login is sent as an empty string.
                zapytanie.Parameters.Add("@login", FbDbType.VarChar).Value = (Login ?? "").ToUpperInvariant();
                using (FbDataReader czytnik = zapytanie.ExecuteReader())
                {
                    // An unknown login is rejected before any password is looked at.
                    if (!czytnik.Read()) return Unauthorized();
                    claims.Add(new Claim(ClaimTypes.GivenName, czytnik.GetValue(0).ToString()));
                    claims.Add(new Claim(ClaimTypes.Surname, czytnik.GetValue(1).ToString()));
                    claims.Add(new Claim("Login", czytnik.GetValue(2).ToString()));
                    haslo = czytnik.GetValue(3).ToString();
                    // Every flag is reduced to "1" or "0": any other value, including NULL,
                    // becomes "0".
                    claims.Add(new Claim("Administrator", czytnik.GetValue(4).ToString().Equals("1") ? "1" : "0"));
                    claims.Add(new Claim("Jednostki", czytnik.GetValue(5).ToString()));
                    autoryzacjaAD = czytnik.GetValue(6).ToString().Equals("1");
                    // Claim i comes from column 7 + i; for example, Uprawnienia[3] ("Ow") is read
                    // from column 10.
                    for (int i = 0; i < Uprawnienia.Length; i++)
                        claims.Add(new Claim(Uprawnienia[i], czytnik.GetValue(7 + i).ToString().Equals("1") ? "1" : "0"));
                }

                if (autoryzacjaAD)
                {
                    //konto katalogu: hasło sprawdza bind do AD
                    var konto = _userRepository.DajListeUzytkownikowAD().FirstOrDefault(u => string.Equals(u.Login, Login, StringComparison.OrdinalIgnoreCase));
                    // A directory account must also appear in the directory list, compared
                    // case-insensitively, because its Dn and Sid come from there.
                    if (konto == null) return Unauthorized();
                    try
                    {
                        using (var ad = new LdapConnection())
                        {
                            ad.Connect(_configuration["AD:Serwer"], _configuration.GetValue<int>("AD:Port"));
                            // A wrong password makes Bind throw LdapException, which becomes 401.
                            // The connection is used only for this check and is disposed right
                            // after.
                            ad.Bind(konto.Dn, Haslo);
                        }
                    }
                    catch (LdapException) { return Unauthorized(); }
                    // Only directory accounts get a SID; local accounts keep the empty string.
                    sid = konto.Sid ?? "";
                }
                else if (!string.Equals(Haslo ?? "", _userRepository.OdkodujHaslo(haslo)))
                {
                    // A local account passes only when the posted password, with null treated as
                    // empty, is ordinally equal to the decoded stored one.
                    return Unauthorized();
                }

                FbCommand rola = new FbCommand("select cast(r.nazwa as varchar(100) character set utf8) from REJESTRY_UZYTKOWNICY u join REJESTRY_ROLE r on u.ID_ROLA = r.id where u.sid = @sid", polaczenie);
                rola.Parameters.Add("@sid", FbDbType.VarChar).Value = sid;
                // The role query runs only when there is a SID, so local accounts get an empty
                // NazwaRoli, and so does a SID with no matching row.
                claims.Add(new Claim("NazwaRoli", sid.Equals("") ? "" : (rola.ExecuteScalar() ?? "").ToString()));
            }
            // SID is always added, even when empty, because DajDaneZalogowanegoUzytkownika reads
            // it with FindFirst(...).Value.
            claims.Add(new Claim("SID", sid));

            // Passing an authentication type makes the identity IsAuthenticated, which the
            // [Authorize] endpoints of ApiController need.
            await HttpContext.SignInAsync("DaldeZo", new ClaimsPrincipal(new ClaimsIdentity(claims, "DaldeZo")));
            // Only a local RequestPath is followed; anything else, including null, redirects to
            // "/".
            return Redirect(Url.IsLocalUrl(RequestPath) ? RequestPath : "/");
        }

        public async Task<IActionResult> Logout()
        {
            // Removes the cookie of the same scheme that Login signs in with.
            await HttpContext.SignOutAsync("DaldeZo");
            return Redirect("/");
        }

        public IActionResult Forbidden()
        {
            return StatusCode(StatusCodes.Status403Forbidden);
        }
    }
}
