/*
 * Narrows a call DataTable to the rows a view needs, using the modes held in the FilterArguments
 * given at construction. The constructor makes an empty result table with the source schema. Both
 * ApplyFilter overloads copy matching rows into that shared table and return it. The one-argument
 * overload picks rows by lost-call mode. The two-argument overload first narrows by call domain
 * into a working table, then filters that table by call result.
 */
using System.Data;
using System.Linq;
using CallView.FORMS.TablesForm;

namespace CallView
{
    class Filters
    {
        //dt -> табличная директория в зависимости от выбора таба
        public Filters(DataTable dt, FilterArguments filterArg)
        {
            this.filterArg = filterArg;
            // Clone copies columns and constraints but no rows, so the result starts empty; Upsert
            // below merges rows on the source's primary key when one exists and adds them
            // otherwise.
            filteredDataTable = dt.Clone();
        }
        /// <summary>
        /// Kept across calls and returned by reference, so rows from earlier calls stay in it
        /// unless the allCalls result branch replaces it with a fresh copy.
        /// </summary>
        DataTable filteredDataTable;
        FilterArguments filterArg; 
        //задание аргументов фильтрации (внутренняя, входящая)
        public DataTable ApplyFilter(DataTable dt)
        {
            // A null forwardState fails every range test here, since a comparison with a null int?
            // is false. Example: empty cdl, MonCrossID starting "1 49" and forwardState 6500000
            // passes callsLeftBeforeRing.
            switch (filterArg.LostCallFilterType)
            {
                case LostInGroupFilterTypes.callsLeftBeforeRing:
                    // Покидарики - внутр. номера, локальные. Были переведены в состояние на ЛОС.
                    dt.AsEnumerable().Where(dr => string.IsNullOrEmpty(dr.Field<string>("cdl")) && dr.Field<string>("MonCrossID").StartsWith("1 49") && dr.Field<int?>("forwardState") >= 6000000 && dr.Field<int?>("forwardState") <= 7000000).CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                // Keeps the complement of the condition below; here only a null cdl counts, not an
                // empty string.
                case LostInGroupFilterTypes.groupLandedCalls:
                    // Публичные звонки, локальные звонки. Кидарики ЛОС  - через раз.
                    dt.AsEnumerable().Where(
                        dr =>
                            !(dr.Field<string>("cdl") == null &&
                            dr.Field<string>("MonCrossID").StartsWith("1 49") && dr.Field<int?>("forwardState") >= 1000000)).CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                // Accepts forwardState 1000000 to 1100000 inclusive or 5000000 to 5999999, so
                // 1050000 passes and 1200000 does not.
                case LostInGroupFilterTypes.callsLeftBeforeAnswer:
                    //Покидарики - внутр. номера, локальные. 13 КД и exit
                    dt.AsEnumerable().Where(dr => dr.Field<string>("cdl") == null && dr.Field<string>("MonCrossID").StartsWith("1 49") && ((dr.Field<int?>("forwardState") >= 1000000 && dr.Field<int?>("forwardState") <= 1100000) || (dr.Field<int?>("forwardState") >= 5000000 && dr.Field<int?>("forwardState") < 6000000))).CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
            }
            return filteredDataTable;
        }
        //основной фильтр таблиц (prefix - применение префиксов, 
        //2 - применим только direction и результат (звонит, лоч, не обслужено и т.д.)
        public DataTable ApplyFilter(DataTable dt, FilterSection args = FilterSection.CallState)
        {
            // dts starts with the schema and no rows. If CallDomainFilterType matches no case, it
            // stays empty and every result filter below sees nothing.
            DataTable dts = dt.Clone();
            switch (filterArg.CallDomainFilterType)
            {
                case CallDomainFilterTypes.allCalls:
                    // нет фильтра
                    dts = dt.Copy();
                    break;
                case CallDomainFilterTypes.onlyLocal:
                    // локальные звонки
                    dt.AsEnumerable().Where(dr => dr.Field<string>("direction").Contains("LOCAL")).CopyToDataTable(dts, LoadOption.Upsert);
                    break;
                case CallDomainFilterTypes.onlyPublic:
                    // публичные звонки
                    dt.AsEnumerable().Where(dr => dr.Field<string>("direction").Contains("PUBLIC")).CopyToDataTable(dts, LoadOption.Upsert);
                    break;
            }
            
            // Reads the domain-filtered dts; every branch except allCalls appends into the
            // existing result table.
            switch (filterArg.CallStateFilterType)
            {
                case CallResultFilterTypes.allCalls:
                    //не применяем фильтр
                    filteredDataTable = dts.Copy();
                    break;
                case CallResultFilterTypes.lost:
                    //потеренные
                    dts.AsEnumerable().Where(dr => dr.Field<bool>("answeredstate") == false).CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                case CallResultFilterTypes.notServed:
                    //не обслуженные
                    dts.AsEnumerable().Where(dr => dr.Field<bool>("answeredstate") == true && dr.Field<int>("forwardstate") > 500 && dr.Field<int>("forwardstate") < 600 || dr.Field<int>("forwardstate") > 600 && dr.Field<int>("forwardstate") < 700).CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                case CallResultFilterTypes.answered:
                    //отвечено
                    dts.AsEnumerable().Where(dr => (dr.Field<int>("forwardstate") > 0 && dr.Field<int>("forwardstate") < 500) ||
                                                   ((dr.Field<bool>("answeredstate") && dr.Field<int>("forwardstate") == 0)))
                            .CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                case CallResultFilterTypes.outAnswered: //Исходящие отвеченные
                    dts.AsEnumerable().Where(dr => dr.Field<bool>("answeredstate"))
                        .CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                case CallResultFilterTypes.outNotAnswered:  //исходящие неотвеченные
                    dts.AsEnumerable().Where(dr => !dr.Field<bool>("answeredstate"))
                        .CopyToDataTable(filteredDataTable, LoadOption.Upsert);
                    break;
                case CallResultFilterTypes.onlyMyCalls:
                    // Only unanswered rows qualify; GetRingers' result is split on commas and must
                    // contain an entry exactly equal to filterArg.agent.
                    dts.AsEnumerable().Where(dr => 
                        !dr.Field<bool>("answeredstate") && FORMS.TablesForm.V6.DT_Modifications.GetRingers(dr.Field<string>("localstate"), filterArg.group).Split(',').Contains(filterArg.agent)).CopyToDataTable(filteredDataTable, LoadOption.Upsert);

                    break;
            }
            return filteredDataTable;
        }
    }
}
