/*
 * Exposes one shared UIProxy instance through Instance for the panels of this layer.
 */
using EF.Templete;

namespace EF.UI {
    public class UIBaseLayerProxy : UIProxy {

        public static readonly UIBaseLayerProxy Instance = new UIBaseLayerProxy();
    }
}
