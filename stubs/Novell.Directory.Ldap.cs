// Stand-in for the Novell.Directory.Ldap client, which no registry here serves, and for the bank's
// directory server (Active Directory), a sign-in service that is not rebuilt. It holds only the members
// that DaldeZo calls. The "directory" is the JSON file stubs/katalog.json (copied beside the program),
// or the file named by the environment variable DALDEZO_KATALOG_AD: a list of accounts, each an object of
// attributes plus its "password". Bind checks the password; Search answers the entries under the base
// that match an LDAP filter of &, |, ! and attr=value terms (* as a wildcard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Novell.Directory.Ldap
{
    public class LdapException : Exception
    {
        public LdapException(string message) : base(message) { }
    }

    public class LdapAttribute
    {
        public LdapAttribute(string value) { StringValue = value; }
        public string StringValue { get; }
    }

    public class LdapEntry
    {
        private readonly Dictionary<string, string> _atrybuty;
        public LdapEntry(Dictionary<string, string> atrybuty) { _atrybuty = atrybuty; }
        public LdapAttribute GetAttribute(string nazwa) => _atrybuty.TryGetValue(nazwa, out var w) ? new LdapAttribute(w) : null;
    }

    public class LdapSearchResults
    {
        private readonly Queue<LdapEntry> _wpisy;
        public LdapSearchResults(IEnumerable<LdapEntry> wpisy) { _wpisy = new Queue<LdapEntry>(wpisy); }
        public bool HasMore() => _wpisy.Count > 0;
        public LdapEntry Next() => _wpisy.Dequeue();
    }

    public class LdapConnection : IDisposable
    {
        public const int ScopeSub = 2;
        private List<Dictionary<string, string>> _katalog;
        private bool _zwiazany;

        /// <summary>
        /// Unlike the real client, which opens a network connection, this reads the accounts from a
        /// JSON file; host and port appear only in the error message when the file is missing.
        /// </summary>
        public void Connect(string host, int port)
        {
            string plik = Environment.GetEnvironmentVariable("DALDEZO_KATALOG_AD");
            if (string.IsNullOrEmpty(plik)) plik = Path.Combine(AppContext.BaseDirectory, "katalog.json");
            if (!File.Exists(plik)) throw new LdapException("Connect Error: " + host + ":" + port);
            _katalog = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(plik))
                .Select(w => new Dictionary<string, string>(w, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public void Bind(string dn, string haslo)
        {
            if (_katalog == null) throw new LdapException("Not connected");
            var wpis = _katalog.FirstOrDefault(w => string.Equals(w.GetValueOrDefault("distinguishedName"), dn, StringComparison.OrdinalIgnoreCase));
            if (wpis == null || string.IsNullOrEmpty(haslo) || wpis.GetValueOrDefault("password") != haslo)
                throw new LdapException("Invalid Credentials");
            _zwiazany = true;
        }

        /// <summary>
        /// Unlike the real client, the scope and the types-only flag are ignored: any entry whose
        /// distinguished name ends with the base is matched, and attribute values are returned even
        /// when only types are asked for.
        /// </summary>
        public LdapSearchResults Search(string baza, int zakres, string filtr, string[] atrybuty, bool tylkoTypy)
        {
            if (!_zwiazany) throw new LdapException("Operations Error: a bind is required");
            int poz = 0;
            var warunek = Filtr(filtr, ref poz);
            return new LdapSearchResults(_katalog
                .Where(w => w.GetValueOrDefault("distinguishedName", "").EndsWith(baza, StringComparison.OrdinalIgnoreCase) && warunek(w))
                .Select(w => new LdapEntry(w.Where(a => a.Key != "password" && (atrybuty == null || atrybuty.Contains(a.Key, StringComparer.OrdinalIgnoreCase)))
                    .ToDictionary(a => a.Key, a => a.Value, StringComparer.OrdinalIgnoreCase))));
        }

        //filtr: "(" ( "&" filtr+ | "|" filtr+ | "!" filtr | atrybut "=" wartość ) ")"
        private static Func<Dictionary<string, string>, bool> Filtr(string f, ref int poz)
        {
            if (poz >= f.Length || f[poz] != '(') throw new LdapException("Filter Error: " + f);
            poz++;
            Func<Dictionary<string, string>, bool> wynik;
            char op = f[poz];
            if (op == '&' || op == '|' || op == '!')
            {
                poz++;
                var czesci = new List<Func<Dictionary<string, string>, bool>>();
                while (poz < f.Length && f[poz] == '(') czesci.Add(Filtr(f, ref poz));
                if (op == '&') wynik = w => czesci.All(c => c(w));
                else if (op == '|') wynik = w => czesci.Any(c => c(w));
                else wynik = w => !czesci.Single()(w);
            }
            else
            {
                int koniec = f.IndexOf(')', poz);
                if (koniec < 0) throw new LdapException("Filter Error: " + f);
                string[] para = f.Substring(poz, koniec - poz).Split('=', 2);
                var wzor = new Regex("^" + string.Join(".*", para[1].Split('*').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase);
                wynik = w => w.TryGetValue(para[0], out var v) && wzor.IsMatch(v);
                poz = koniec;
            }
            if (poz >= f.Length || f[poz] != ')') throw new LdapException("Filter Error: " + f);
            poz++;
            return wynik;
        }

        /// <summary>
        /// Only drops the bind, whereas the real client's Dispose also disconnects from the server.
        /// </summary>
        public void Dispose() { _zwiazany = false; }
    }
}
