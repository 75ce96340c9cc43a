using System.Windows;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using System.Security.Cryptography;
using DevExpress.Data.Linq;
using DevExpress.Xpf.Grid;
using DevExpress.Xpo;

namespace Core.Utilits
{
    /// <summary>
    /// Internal list selector.
    /// </summary>
    enum SD_ListIdentifier
    {
        pbx,
        server,
        stations
    }
    /// <summary>
    /// Action kinds for a contact.
    /// </summary>
    public enum ContactActions { add, edit, delete}
   
}
