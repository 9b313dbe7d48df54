using System;

namespace GameLibrary.ProviderPlugIn
{
    /// <summary>
    /// A provider's identity.
    /// </summary>
    public interface IProviderData
    {
        Guid GUID { get; }
        string Name { get; }
        string Site { get; }
    }
}
