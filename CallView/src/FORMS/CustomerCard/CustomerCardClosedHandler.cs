using System;

namespace CallView.FORMS.CustomerCard
{
    /// <summary>
    /// Defines the <see cref="CustomerCardClosedHandler" />
    /// </summary>
    public delegate void CustomerCardClosedHandler(Guid inforowId);
}
