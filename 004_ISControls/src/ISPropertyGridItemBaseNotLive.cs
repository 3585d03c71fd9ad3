/*
 * A property grid item base type with no added members or behavior.
 */
namespace IS.Controls {
    public class ISPropertyGridItemBaseNotLive: ISPropertyGridItemBase {
        public ISPropertyGridItemBaseNotLive() {
        }
    }
}
