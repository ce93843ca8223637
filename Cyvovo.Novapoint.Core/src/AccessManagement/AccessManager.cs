using Cyvovo.Core.AccessManagement;

namespace Cyvovo.Novapoint.AccessManagement
{
    /// <summary>
    /// The program's access manager: whether the user may work, as given by the licence.
    /// </summary>
    public class AccessManager : AccessManagerBase
    {
        public static AccessManager Instance { get; } = new AccessManager();
    }
}
