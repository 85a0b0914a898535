// Stand-in for the game's ZRoutedRpc: named RPCs, to a peer or to everybody, optionally aimed
// at one object's ZNetView. All of it runs in this one process (this machine is server and
// client): a call to this session or to everybody runs here at once, a call to another peer
// finds nobody. Each ZPackage argument arrives as a fresh copy read from its start.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

public partial class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;
    public Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc() { instance = this; }

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;

    public void InvokeRoutedRPC(string methodName, params object[] parameters)
        => InvokeRoutedRPC(Everybody, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (!ReachesHere(targetPeerID)) return;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f))
            Call(f, ZDOMan.GetSessionID(), parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        if (!ReachesHere(targetPeerID) || ZDOMan.instance == null) return;
        ZNetView view = ZDOMan.instance.FindView(targetZDO);
        if (view != null) view.HandleRoutedRPC(ZDOMan.GetSessionID(), methodName.GetStableHashCode(), parameters);
    }

    static bool ReachesHere(long target) => target == Everybody || target == ZDOMan.GetSessionID();

    public static void Call(Delegate f, long sender, object[] parameters)
    {
        parameters ??= new object[0];
        object[] args = new object[parameters.Length + 1];
        args[0] = sender;
        for (int i = 0; i < parameters.Length; i++)
            args[i + 1] = parameters[i] is ZPackage pkg ? new ZPackage(pkg.GetArray()) : parameters[i];
        try { f.DynamicInvoke(args); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
