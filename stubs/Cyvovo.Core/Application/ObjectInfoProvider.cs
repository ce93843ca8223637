// Stand-in for the maker's object information provider: the name a view shows for a model object,
// which the model objects give as their text.
namespace Cyvovo.Core.Application
{
    public class ObjectInfoProvider
    {
        public string GetObjectName(object modelObject)
        {
            return modelObject?.ToString();
        }
    }
}
