/*
 * Gives this model the product name that the settings report writes out.
 */
namespace CCCWrap.Model {
    class CY300 : CCModel {
        public override string Name() {
            return "MSC-CY300";
        }
    }
}
