/*
 * Exposes one shared UIProxy instance through Instance for the panels of this layer.
 */
using EF.Templete;

namespace EF.UI {
    public class UIGuideLayerProxy : UIProxy {

        public static readonly UIGuideLayerProxy Instance = new UIGuideLayerProxy();
    }
}
