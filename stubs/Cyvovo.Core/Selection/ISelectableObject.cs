// Stand-in for the framework's selection marker: an object the application's selection may hold.
namespace Cyvovo.Core.Selection
{
    /// <summary>Marks a model object that can be put in the application's selection.</summary>
    public interface ISelectableObject
    {
    }
}
