/*
 * Creates a fresh NoInternetConnectionViewModel on each Create call, giving every instance the
 * same ILannoliaApiLogicService received at construction, so callers need no reference to that
 * service.
 */
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class NoInternetConnectionViewModelFactory : INoInternetConnectionViewModelFactory
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;

        public NoInternetConnectionViewModelFactory(ILannoliaApiLogicService lannoliaApiLogicService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
        }
        
        public NoInternetConnectionViewModel Create()
        {
            return new NoInternetConnectionViewModel(_lannoliaApiLogicService);
        }
    }
}
