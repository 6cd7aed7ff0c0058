/*
 * Bundles six settable flags and counts about a share by email; nothing validates them or ties
 * them together.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure {
    public class SharedByEmailArg {
        public bool IsCollection { get; set; }
        public int NumberOfItems { get; set; }
        public int NumberOfRecepients { get; set; }
        public bool LoggedToSaleForce { get; set; }
        public bool OnePage { get; set; }
        public bool ContentShared { get; set; }
    }
}
