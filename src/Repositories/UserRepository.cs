/*
 * Keeps process-wide state and settings lookups behind one repository. Connection strings and the
 * STIR-only switch are read from configuration on every call. The two CRM lists sit in fields that
 * are read and replaced under one lock. Passwords are turned to and from Base64 text, and
 * directory users are read over a fresh LDAP connection on each call. No method needs another to
 * run first, and the CRM lists start empty and stay empty until a Set call replaces them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Configuration;
using Novell.Directory.Ldap;
using DaldeZo.Wspolne;

namespace DaldeZo.Repositories
{
    /// <summary>
    /// Registered as a singleton: the two CRM lists live for the whole process and are shared by all requests.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        private readonly IConfiguration _configuration;
        /// <summary>
        /// One lock object serves both list fields, and it guards only reading and replacing their
        /// references.
        /// </summary>
        private readonly object _blokada = new object();
        private List<ZgodaKlienta> _zgodyKlientowCRM = new List<ZgodaKlienta>();
        private List<KontoKlientaCRM> _kontaKlientowCRM = new List<KontoKlientaCRM>();

        public UserRepository(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string DajPolaczenieFB() => _configuration["PolaczenieFB"];
        public string DajPolaczenieFB_STIR() => _configuration["PolaczenieFB_STIR"];
        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        public bool DajTylkoSTIR() => _configuration.GetValue<bool>("TylkoSTIR");

        /// <summary>
        /// The caller gets the shared list itself, not a copy. Changes made to it are seen by every
        /// other caller and are not covered by the lock.
        /// </summary>
        public List<ZgodaKlienta> GetWszystkieZgodyKlientowCRM() { lock (_blokada) return _zgodyKlientowCRM; }
        /// <summary>
        /// A null argument is stored as an empty list, so the getters never return null.
        /// </summary>
        public void SetWszystkieZgodyKlientowCRM(List<ZgodaKlienta> lista) { lock (_blokada) _zgodyKlientowCRM = lista ?? new List<ZgodaKlienta>(); }
        public List<KontoKlientaCRM> GetWszystkieKontaKlientowCRM() { lock (_blokada) return _kontaKlientowCRM; }
        public void SetWszystkieKontaKlientowCRM(List<KontoKlientaCRM> lista) { lock (_blokada) _kontaKlientowCRM = lista ?? new List<KontoKlientaCRM>(); }

        //hasła w bazie są przechowywane w postaci odwracalnej (Base64 z UTF-8)
        public string ZakodujHaslo(string haslo) => Convert.ToBase64String(Encoding.UTF8.GetBytes(haslo ?? ""));
        /// <summary>
        /// Null or empty input gives an empty string. Any other text must be valid Base64,
        /// otherwise Convert.FromBase64String throws FormatException.
        /// </summary>
        public string OdkodujHaslo(string haslo) => string.IsNullOrEmpty(haslo) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(haslo));

        /// <summary>
        /// The directory's person accounts, read with the search account of the settings (section AD).
        /// </summary>
        public List<UzytkownikAD> DajListeUzytkownikowAD()
        {
            var ad = _configuration.GetSection("AD");
            var lista = new List<UzytkownikAD>();
            using (var polaczenie = new LdapConnection())
            {
                // Connect must come before Bind. Each call opens its own connection, and the using
                // block disposes it even when the search throws.
                polaczenie.Connect(ad["Serwer"], ad.GetValue<int>("Port"));
                polaczenie.Bind(ad["Uzytkownik"], ad["Haslo"]);
                // The filter keeps entries that are both of class user and of category person.
                // Only the five listed attributes are asked for, with their values, because
                // typesOnly is false.
                var wyniki = polaczenie.Search(ad["BazaWyszukiwania"], LdapConnection.ScopeSub, "(&(objectClass=user)(objectCategory=person))",
                    new[] { "sAMAccountName", "givenName", "sn", "distinguishedName", "objectSid" }, false);
                while (wyniki.HasMore())
                {
                    LdapEntry wpis = wyniki.Next();
                    // Where GetAttribute gives null for an attribute, the ?. operator leaves that
                    // property null instead of throwing.
                    lista.Add(new UzytkownikAD
                    {
                        Login = wpis.GetAttribute("sAMAccountName")?.StringValue,
                        Imie = wpis.GetAttribute("givenName")?.StringValue,
                        Nazwisko = wpis.GetAttribute("sn")?.StringValue,
                        Dn = wpis.GetAttribute("distinguishedName")?.StringValue,
                        Sid = wpis.GetAttribute("objectSid")?.StringValue
                    });
                }
            }
            return lista;
        }
    }
}
