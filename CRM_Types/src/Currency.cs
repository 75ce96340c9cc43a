/*
 * Currencies numbered by position, USD 0 to RUB 5, as Account.CurrencyID stores them.
 */
namespace CRM_Types
{
    public enum Currency
    {
        USD, EUR, LEI, HRN, PND, RUB
    }
}
