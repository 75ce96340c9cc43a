/*
 * Declares two enums: SD_ListIdentifier (pbx, server, stations) and ContactActions (add, edit,
 * delete).
 */
using System.Windows;
using System.Security.Cryptography;

namespace Core.Utilits
{
    public enum SD_ListIdentifier
    {
        pbx,
        server,
        stations
    }
    public enum ContactActions { add, edit, delete}
   
}
