/*
 * Is the abstract base for a provider's identity, whose GUID, name and site each subclass
 * supplies.
 */
using System;

namespace GameLibrary.ProviderPlugIn.Classes
{
    public abstract class ProviderData : IProviderData
    {
        public abstract Guid GUID { get; }
        public abstract string Name { get; }
        public abstract string Site { get; }
    }
}
