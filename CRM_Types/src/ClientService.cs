/*
 * Holds one service registered for a client, with its status and its registration and modification
 * dates.
 */
using System;

namespace CRM_Types
{
    public class ClientService
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string ServiceDescription { get; set; }
        public DateTime RegistrationDate { get; set; }
        public DateTime ModificationDate { get; set; }
    }
}
