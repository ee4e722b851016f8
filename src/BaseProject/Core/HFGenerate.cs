// The main app's host for the hot-fix classes: HFExtralData/BaseMono/MsgHandler components, the HFGenerateBase classes they create by name, and ILGameObjectTool.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// One entry of ExtralDatas: a transform the hot-fix class reads by index, with optional sub-entries (Info).
[Serializable]
public class ExtralData
{
    public Transform Target;
    public ExtralData[] Info = new ExtralData[0];
}

// One entry of ExtralDataObjs: an asset (texture, prefab, clip, animator controller ...).
[Serializable]
public class ExtralDataObj
{
    public UnityEngine.Object Target;
}

public class HFExtralData : MonoBehaviour
{
    public ExtralData[] ExtralDatas = new ExtralData[0];
    public ExtralDataObj[] ExtralDataObjs = new ExtralDataObj[0];
}

// Creates the hot-fix class named by ClassName (full or short name) and forwards Unity's calls to it.
public class BaseMono : HFExtralData
{
    public string ClassName;
    [NonSerialized]
    HFGenerateBase instance;
    static Dictionary<string, Type> types = new Dictionary<string, Type>();

    public static Type FindType(string name)
    {
        Type t;
        if (!types.TryGetValue(name, out t))
        {
            foreach (Type it in typeof(BaseMono).Assembly.GetTypes())
            {
                if (typeof(HFGenerateBase).IsAssignableFrom(it) && (it.FullName == name || it.Name == name))
                {
                    t = it;
                    break;
                }
            }
            types[name] = t;
        }
        return t;
    }

    // The hot-fix instance, created (BaseMono set, Init called) on first use, so that callers reach it before its object is awake.
    public HFGenerateBase GetInstance()
    {
        if (instance == null && !string.IsNullOrEmpty(ClassName))
        {
            instance = (HFGenerateBase)Activator.CreateInstance(FindType(ClassName));
            instance.BaseMono = this;
            instance.Init();
        }
        return instance;
    }

    public virtual void Awake()
    {
        HFGenerateBase hf = GetInstance();
        if (hf != null) hf.Awake();
    }

    public virtual void OnEnable()
    {
        HFGenerateBase hf = GetInstance();
        if (hf != null) hf.OnEnable();
    }

    public virtual void Start()
    {
        HFGenerateBase hf = GetInstance();
        if (hf != null) hf.Start();
    }

    public virtual void Update()
    {
        HFGenerateBase hf = GetInstance();
        if (hf != null) hf.Update();
    }

    public virtual void OnDisable()
    {
        if (instance != null) instance.OnDisable();
    }

    public virtual void OnDestroy()
    {
        if (instance != null) instance.OnDestroy();
    }

    public virtual void OnApplicationPause(bool pause)
    {
        if (instance != null) instance.OnApplicationPause(pause);
    }

    public virtual void OnApplicationFocus(bool focus)
    {
        if (instance != null) instance.OnApplicationFocus(focus);
    }

    public virtual void OnApplicationQuit()
    {
        if (instance != null) instance.OnApplicationQuit();
    }
}

// The host of HFGenerateBaseMsg classes (and of main-app receivers that override HandleMsg): FrameWork messages
// reach every MsgHandler that registered the id with InitMsg, until it is destroyed.
public class MsgHandler : BaseMono
{
    static Dictionary<int, List<MsgHandler>> handlers = new Dictionary<int, List<MsgHandler>>();

    public void InitMsg(List<int> msgIds)
    {
        foreach (int id in msgIds)
        {
            List<MsgHandler> list;
            if (!handlers.TryGetValue(id, out list))
            {
                list = new List<MsgHandler>();
                handlers.Add(id, list);
            }
            if (!list.Contains(this))
            {
                list.Add(this);
            }
        }
    }

    public static void SendMsg(int msgId, object data)
    {
        List<MsgHandler> list;
        if (handlers.TryGetValue(msgId, out list))
        {
            foreach (MsgHandler h in list.ToArray())
            {
                h.HandleMsg(msgId, data);
            }
        }
    }

    public virtual void HandleMsg(int msgId, object data)
    {
        HFGenerateBaseMsg hf = GetInstance() as HFGenerateBaseMsg;
        if (hf != null) hf.HandleMsg(msgId, data);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        foreach (List<MsgHandler> list in handlers.Values)
        {
            list.Remove(this);
        }
    }
}

public class HFGenerateBase
{
    public BaseMono BaseMono { get; set; }

    public virtual void Init() { }
    public virtual void Awake() { }
    public virtual void OnEnable() { }
    public virtual void Start() { }
    public virtual void Update() { }
    public virtual void OnDisable() { }
    public virtual void OnDestroy() { }
    public virtual void OnApplicationPause(bool pause) { }
    public virtual void OnApplicationFocus(bool focus) { }
    public virtual void OnApplicationQuit() { }
}

// A hot-fix class that receives FrameWork messages; its host is a MsgHandler.
public class HFGenerateBaseMsg : HFGenerateBase
{
    public new MsgHandler BaseMono
    {
        get { return (MsgHandler)base.BaseMono; }
    }

    public virtual void HandleMsg(int msgId, object data) { }
}

public static class ILGameObjectTool
{
    // The hot-fix instance of type T hosted on the object (or below it).
    public static T GetILComponent<T>(this GameObject go) where T : HFGenerateBase
    {
        foreach (BaseMono bm in go.GetComponentsInChildren<BaseMono>(true))
        {
            Type t = string.IsNullOrEmpty(bm.ClassName) ? null : BaseMono.FindType(bm.ClassName);
            if (t != null && typeof(T).IsAssignableFrom(t))
            {
                return (T)bm.GetInstance();
            }
        }
        return null;
    }

    public static T GetILComponent<T>(this Transform tr) where T : HFGenerateBase
    {
        return GetILComponent<T>(tr.gameObject);
    }

    public static T GetILMsgComponent<T>(this Transform tr) where T : HFGenerateBaseMsg
    {
        return GetILComponent<T>(tr.gameObject);
    }

    // The exception and its inner exceptions with their stack traces, one block each.
    public static string ExtractAllStackTrace(Exception e, string title, int level)
    {
        StringBuilder sb = new StringBuilder();
        if (title != null) sb.AppendLine(title);
        for (Exception it = e; it != null; it = it.InnerException, level++)
        {
            sb.AppendLine("[" + level + "] " + it.GetType().FullName + ": " + it.Message);
            sb.AppendLine(it.StackTrace);
        }
        return sb.ToString();
    }
}
