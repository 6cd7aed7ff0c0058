/*
 * Internal class with no members or behaviour of its own.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    internal class EmptyModel
    {
    }
}
