/*
 * Describes a payment card in memory, with no table mapping: a CardProduct gives a product a name
 * and type and points to its Card, which lists its linked accounts and holds one selected account.
 */
using System;
using System.Collections.ObjectModel;

namespace CRM_Types
{
    public class CardProduct
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public Card Card { get; set; }
    }


    public class Card
    {
        public int Id { get; set; }
        public string CardType { get; set; }
        public string PlasticType { get; set; }
        public Currency Currency { get; set; }
        public string CardStatus { get; set; }
        public string PlasticStatus { get; set; }
        public DateTime EmissionDate { get; set; }
        public DateTime CancelDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public string Branch { get; set; }
        public string Division { get; set; }
        public string LastOperation { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// SelectedAccount is set separately and is not checked against this collection.
        /// </summary>
        public ObservableCollection<Account> Accounts { get; set; }
        public Account SelectedAccount { get; set; }


    }
}
