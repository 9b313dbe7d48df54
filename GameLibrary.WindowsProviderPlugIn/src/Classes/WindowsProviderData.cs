/*
 * Fixed identity of the Windows provider: a constant GUID parsed again on each read, the name
 * "Windows", and an empty site string.
 */
using GameLibrary.ProviderPlugIn.Classes;
using System;

namespace GameLibrary.WindowsProviderPlugIn.Classes
{
    public class WindowsProviderData : ProviderData
    {
        public override Guid GUID { get { return Guid.Parse("AF9894A2-E6E2-40CE-8144-0E8934CD9EDA"); } }
        public override string Name { get { return "Windows"; } }
        public override string Site { get { return ""; } }
    }
}
