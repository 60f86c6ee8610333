namespace Norvomex.Foundation.Interface
{
    using System;

    /// <summary>
    /// Reports whether the hotspot service could be started.
    /// </summary>
    public interface IServiceStatus
    {
        event Action<bool> ServiceStartedCompleted;
    }
}
