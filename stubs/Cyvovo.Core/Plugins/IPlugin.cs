// Stand-in for the maker's plug-in interface.
namespace Cyvovo.Core.Plugins
{
    public interface IPlugin
    {
        string Name { get; }
    }
}
