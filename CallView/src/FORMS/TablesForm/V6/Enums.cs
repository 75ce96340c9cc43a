using System;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace CallView.FORMS.TablesForm.V6
{
    /// <summary>
    /// Defines the FilterArgumentsReady delegate; menu is the filter menu the choice was made in
    /// </summary>
    public delegate void FilterArgumentsReady(CallDomainFilterTypes domainArg, CallResultFilterTypes resultArg, object menu);
}

namespace CallView
{
    /// <summary>
    /// Defines the Enum <see cref="CallResultFilterTypes" />
    /// </summary>
    public enum CallResultFilterTypes : int
    {
        /// <summary>
        /// Defines the allCalls
        /// </summary>
        allCalls = 0,

        /// <summary>
        /// Defines the lost
        /// </summary>
        lost = 2,

        /// <summary>
        /// Defines the notServed
        /// </summary>
        notServed = 3,

        /// <summary>
        /// Defines the answered
        /// </summary>
        answered = 1,

        /// <summary>
        /// Defines the onlyMyCalls
        /// </summary>
        onlyMyCalls = 4,

        /// <summary>
        /// Defines the outAnswered
        /// </summary>
        outAnswered = 5,

        /// <summary>
        /// Defines the outNotAnswered
        /// </summary>
        outNotAnswered = 6
    }

    /// <summary>
    /// Filters calls by origin and travels with CallResultFilterTypes through the
    /// FilterArgumentsReady delegate. The values are explicit ints 0 to 2, so code that stores or
    /// casts them keeps working only if these numbers stay fixed; allCalls = 0 is the default and
    /// applies no origin filter.
    /// </summary>
    public enum CallDomainFilterTypes : int
    {
        /// <summary>
        /// Defines the allCalls
        /// </summary>
        allCalls = 0,

        /// <summary>
        /// Defines the onlyLocal
        /// </summary>
        onlyLocal =1,

        /// <summary>
        /// Defines the onlyPublic
        /// </summary>
        onlyPublic = 2
    }

    /// <summary>
    /// Filters calls lost in a group, using explicit values 0 to 3, with all = 0 meaning no
    /// filtering. The two "left before" values separate callers who hung up before ringing from
    /// those who hung up before being answered.
    /// </summary>
    public enum LostInGroupFilterTypes : int
    {
        /// <summary>
        /// Defines the all
        /// </summary>
        all = 0,

        /// <summary>
        /// Defines the groupLandedCalls
        /// </summary>
        groupLandedCalls = 1,

        /// <summary>
        /// Defines the callsLeftBeforeRing
        /// </summary>
        callsLeftBeforeRing =2,

        /// <summary>
        /// Defines the callsLeftBeforeAnswer
        /// </summary>
        callsLeftBeforeAnswer = 3


    }

    /// <summary>
    /// The parts of a report a filter applies to; CallState (2) filters by direction and call result only.
    /// </summary>
    public enum FilterSection : int
    {
        CallState = 2
    }
}
