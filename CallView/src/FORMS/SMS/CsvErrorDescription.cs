namespace CallView.FORMS.SMS
{
    /// <summary>
    /// One problem found in a CSV list: the row and the field name that is empty.
    /// </summary>
    public class CsvErrorDescription
    {
        public int RowNr { set; get; }
        public string MissMatchedField { set; get; }
    }
}
