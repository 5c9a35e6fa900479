using System.Collections.Generic;
using DaldeZo.Wspolne;

namespace DaldeZo.Repositories
{
    /// <summary>
    /// Settings, the CRM lists shared by all requests, password encoding and the directory's accounts.
    /// </summary>
    public interface IUserRepository
    {
        string DajPolaczenieFB();
        string DajPolaczenieFB_STIR();
        bool DajTylkoSTIR();
        List<ZgodaKlienta> GetWszystkieZgodyKlientowCRM();
        void SetWszystkieZgodyKlientowCRM(List<ZgodaKlienta> lista);
        List<KontoKlientaCRM> GetWszystkieKontaKlientowCRM();
        void SetWszystkieKontaKlientowCRM(List<KontoKlientaCRM> lista);
        string ZakodujHaslo(string haslo);
        string OdkodujHaslo(string haslo);
        List<UzytkownikAD> DajListeUzytkownikowAD();
    }
}
