/*
 * Chainable extension methods for GameObject and Component. Most return their receiver so calls
 * chain, e.g. go.Show().Name("x").Layer(5); Clone returns the new copy instead, and DestroySelf
 * ends the chain.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  GameObject 扩展方法
/// </summary>
public static class GameObjectExtension {
	public static GameObject Show(this GameObject selfObj)
    {
        selfObj.SetActive(true);
        return selfObj;
    }

    public static GameObject Hide(this GameObject selfObj)
    {
        selfObj.SetActive(false);
        return selfObj;
    }

    public static GameObject Name(this GameObject selfObj,string name)
    {
        selfObj.name = name;
        return selfObj;
    }

    /// <summary>
    /// 设置物体层级
    /// </summary>
    /// <param name="selfObj"></param>
    /// <param name="layer"></param>
    /// <returns></returns>
    public static GameObject Layer(this GameObject selfObj,int layer)
    {
        selfObj.layer = layer;

        // Recurses through each child's transform, so the layer is set on the whole subtree, not
        // just this object.
        foreach (Transform item in selfObj.transform)
        {
            Layer(item.gameObject, layer);
        }
        
        return selfObj;
    }

    public static GameObject Parent(this GameObject selfObj, Transform parent)
    {
        // Assigning transform.parent keeps the world position, rotation and scale.
        selfObj.transform.parent = parent;
        return selfObj;
    }

    public static GameObject Clone(this GameObject selfObj)
    {
        return UnityEngine.Object.Instantiate(selfObj);
    }

    public static void DestroySelf(this GameObject selfObj)
    {
        // Unity destroys the object at the end of the current frame, not immediately.
        UnityEngine.Object.Destroy(selfObj);
    }


    public static GameObject OperateComponent<T>(this GameObject selfObj, Action<T> operateAction)
    {
        T t = selfObj.GetComponent<T>();
        // The action is invoked even when no component of type T is found.
        operateAction(t);
        return selfObj;
    }

    public static T Show<T>(this T selfComponent) where T : Component
    {
        Show(selfComponent.gameObject);
        return selfComponent;
    }

    public static T Hide<T>(this T selfComponent) where T : Component
    {
        Hide(selfComponent.gameObject);
        return selfComponent;
    }
}
