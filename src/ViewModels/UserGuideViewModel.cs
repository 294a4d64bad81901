/*
 * An empty view model whose constructor does nothing.
 */
namespace Composite.ViewModels
{
    public class UserGuideViewModel : ViewModelBase
    {
        public UserGuideViewModel()
        {
        }
    }
}
