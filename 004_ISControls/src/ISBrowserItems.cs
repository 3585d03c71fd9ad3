/*
 * Thread-safe collection of ISBrowserItem objects with no added members.
 */
namespace IS.Controls {
    public class ISBrowserItems: IS.Helper.ThreadSafeCollection<ISBrowserItem> {
        public ISBrowserItems() {
        }
    }
}
