// Builds scene objects in code for the start: plain nodes, captions and the hosts of the hot-fix classes (activated once the scene is complete).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// Holds the hosts built since the last ActivateHosts call. The list is static, so it is shared
    /// by every caller.
    /// </summary>
    static readonly List<GameObject> hosts = new List<GameObject>();

    public static Transform Node(Transform parent, string name, params Type[] components)
    {
        // A null parent leaves the node at the scene root. Each node gets a RectTransform, so it
        // can sit under a UI canvas.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go.transform;
    }

    public static Text Caption(Transform parent, string caption)
    {
        Text text = Node(parent, "Text", typeof(Text)).GetComponent<Text>();
        text.text = caption;
        return text;
    }

    public static Transform Host(string className, Transform parent, string name, Transform[] datas, UnityEngine.Object[] objs = null)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // The host starts inactive, so Unity does not run Awake on its component until
        // ActivateHosts. By then ClassName and the data arrays below have been set.
        go.SetActive(false);
        go.transform.SetParent(parent);
        // A class name that FindType cannot resolve gives null, and IsAssignableFrom(null) is
        // false, so such a name gets a plain BaseMono.
        BaseMono host = typeof(HFGenerateBaseMsg).IsAssignableFrom(BaseMono.FindType(className)) ? go.AddComponent<MsgHandler>() : go.AddComponent<BaseMono>();
        host.ClassName = className;
        // datas must not be null, because Array.ConvertAll throws on a null array. A null objs
        // becomes an empty array instead.
        host.ExtralDatas = Array.ConvertAll(datas, d => new ExtralData { Target = d });
        host.ExtralDataObjs = Array.ConvertAll(objs ?? new UnityEngine.Object[0], o => new ExtralDataObj { Target = o });
        hosts.Add(go);
        return go.transform;
    }

    // Wakes the hosts in the order they were built.
    public static void ActivateHosts()
    {
        foreach (GameObject go in hosts)
        {
            go.SetActive(true);
        }
        // The list is cleared so that a later call does not reactivate these hosts. Hosts built
        // after this wait for the next call.
        hosts.Clear();
    }
}
