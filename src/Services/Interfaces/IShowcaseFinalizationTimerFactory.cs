/*
 * Declares creation of the ShowcaseFinalizationTimer for a ShowcaseModel; start-up and each send
 * create one per pending showcase.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IShowcaseFinalizationTimerFactory
    {
        ShowcaseFinalizationTimer Create(ShowcaseModel showcaseModel);
    }
}
