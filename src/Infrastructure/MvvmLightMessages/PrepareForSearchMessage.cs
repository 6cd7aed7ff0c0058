/*
 * Empty message class whose type alone is the signal; it holds no data.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class PrepareForSearchMessage
    {
    }
}
