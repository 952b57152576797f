/*
 * Exposes one shared UIProxy instance through Instance for the panels of this layer.
 */
using EF.Templete;

namespace EF.UI {
    public class UIOverLayerProxy : UIProxy {

        public static readonly UIOverLayerProxy Instance = new UIOverLayerProxy();
    }
}
