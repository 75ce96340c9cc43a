/*
 * Carries a view's filter choices: lost-in-group, call domain and call result types, plus group
 * and agent strings that start empty.
 */
namespace CallView
{
    public class FilterArguments
    {
        public LostInGroupFilterTypes LostCallFilterType{get;set;}
        public CallDomainFilterTypes CallDomainFilterType{get;set;}
        public CallResultFilterTypes CallStateFilterType { get; set; }

        public string group = string.Empty;
        public string agent = string.Empty;


        public FilterArguments()
        {

        }
    }
}
