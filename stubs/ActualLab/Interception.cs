// Stand-in for the ActualLab.Interception package (not served by any registry here): the types and
// members that the generated proxies in Server.UI/Services/Fusion/ActualLabProxies call.
using System.Reflection;

namespace ActualLab.Interception
{
    /// <summary>
    /// A proxy whose calls go through its Interceptor.
    /// </summary>
    public interface IProxy
    {
        Interceptor Interceptor { get; set; }
    }

    public interface IRequiresAsyncProxy
    {
    }

    /// <summary>
    /// One call: the proxy, the method, its arguments and the delegate that runs the target.
    /// </summary>
    public sealed class Invocation(object proxy, MethodInfo method, ArgumentList arguments, Delegate interceptedDelegate)
    {
        public object Proxy { get; } = proxy;
        public MethodInfo Method { get; } = method;
        public ArgumentList Arguments { get; } = arguments;
        public Delegate InterceptedDelegate { get; } = interceptedDelegate;
    }

    /// <summary>
    /// Runs each call through to its target, with no caching.
    /// </summary>
    public class Interceptor
    {
        public virtual TResult Intercept<TResult>(Invocation invocation) =>
            ((Func<ArgumentList, TResult>)invocation.InterceptedDelegate)(invocation.Arguments);
    }

    public abstract class ArgumentList
    {
        public static ArgumentListG1<T0> New<T0>(T0 item0) => new() { Item0 = item0 };
        public static ArgumentListG2<T0, T1> New<T0, T1>(T0 item0, T1 item1) => new() { Item0 = item0, Item1 = item1 };
        public static ArgumentListG3<T0, T1, T2> New<T0, T1, T2>(T0 item0, T1 item1, T2 item2) =>
            new() { Item0 = item0, Item1 = item1, Item2 = item2 };
        public static ArgumentListG5<T0, T1, T2, T3> New<T0, T1, T2, T3, T4>(T0 item0, T1 item1, T2 item2, T3 item3, T4 item4) =>
            new() { Item0 = item0, Item1 = item1, Item2 = item2, Item3 = item3, Item4 = item4 };
    }

    public class ArgumentListG1<T0> : ArgumentList { public T0 Item0 = default!; }
    public class ArgumentListG2<T0, T1> : ArgumentListG1<T0> { public T1 Item1 = default!; }
    public class ArgumentListG3<T0, T1, T2> : ArgumentListG2<T0, T1> { public T2 Item2 = default!; }

    /// <summary>
    /// Five items: the first four typed, the fifth held as an object.
    /// </summary>
    public class ArgumentListG5<T0, T1, T2, T3> : ArgumentListG3<T0, T1, T2>
    {
        public T3 Item3 = default!;
        public object? Item4;
    }

    public class ArgumentListS1 : ArgumentList { public object? Item0; }
    public class ArgumentListS2 : ArgumentListS1 { public object? Item1; }
    public class ArgumentListS3 : ArgumentListS2 { public object? Item2; }
    public class ArgumentListS5 : ArgumentListS3 { public object? Item3; public object? Item4; }
}

namespace ActualLab.Interception.Internal
{
    public abstract class InterfaceProxy
    {
        public object? ProxyTarget { get; set; }
    }

    public static class Errors
    {
        public static Exception NoInterceptor() => new InvalidOperationException("The proxy has no interceptor.");
    }

    public static class ProxyHelper
    {
        public static MethodInfo GetMethodInfo(Type type, string name, Type[] argumentTypes) =>
            type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, argumentTypes)
            ?? throw new MissingMethodException(type.Name, name);
    }
}

namespace ActualLab.Interception.Trimming
{
    /// <summary>
    /// Nothing is trimmed here, so there is nothing to keep.
    /// </summary>
    public class ProxyCodeKeeper
    {
        public void KeepProxy<TBase, TProxy>() { }
        public void KeepAsyncMethod<TResult, T1>(string name) { }
        public void KeepAsyncMethod<TResult, T1, T2>(string name) { }
        public void KeepAsyncMethod<TResult, T1, T2, T3>(string name) { }
        public void KeepAsyncMethod<TResult, T1, T2, T3, T4, T5>(string name) { }
    }
}

namespace ActualLab.Trimming
{
    /// <summary>
    /// Nothing is trimmed here, so kept-code actions never need to run.
    /// </summary>
    public static class CodeKeeper
    {
        public static void AddAction(Action action) { }
        public static T Get<T>() where T : new() => new();
        public static void FakeCallSilently<T>(Func<T> call) { }
    }
}

namespace ActualLab.CommandR
{
    public interface ICommandService { }
}

namespace ActualLab.Rpc
{
    public interface IRpcService { }
}
