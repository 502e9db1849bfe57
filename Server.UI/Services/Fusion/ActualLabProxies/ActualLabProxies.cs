/*
 * Defines four ActualLab interception proxies. Two wrap the IOnlineUserTracker and
 * IUserSessionTracker interfaces and forward to ProxyTarget. The other two subclass
 * OnlineUserTracker and UserSessionTracker and forward to the base implementation. Every proxied
 * method takes the same path: it packs its arguments into an ArgumentList, wraps them in an
 * Invocation with a cached MethodInfo and a cached unpacking delegate, and passes that Invocation
 * to the interceptor delegate for its return type. Only the IProxy.Interceptor setter fills those
 * interceptor delegates, so it must run before any proxied call, or the call throws NoInterceptor.
 * Module initializers register trimming hints for each proxy.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using ActualLab.Interception.Internal;
using ActualLab.Trimming;
#pragma warning disable CA1010, CA1064, CA2211, MA0160
#pragma warning disable IL2046, IL2091
#nullable enable

namespace Telridor.VelteVio.Server.UI.Services.Fusion.ActualLabProxies;

/// <summary>
/// Interface proxy for IOnlineUserTracker. A call reaches ProxyTarget only if the interceptor runs
/// the Invocation's delegate, and that delegate dereferences ProxyTarget with no null check.
/// </summary>
public sealed class IOnlineUserTrackerProxy : global::ActualLab.Interception.Internal.InterfaceProxy, IOnlineUserTracker, global::ActualLab.Fusion.IComputeService, global::ActualLab.CommandR.ICommandService, global::ActualLab.Rpc.IRpcService, global::ActualLab.Interception.IRequiresAsyncProxy, global::ActualLab.Interception.IProxy
{
    public global::System.Threading.Tasks.Task Add(global::System.String sessionId, UserInfo userInfo, global::System.Threading.CancellationToken cancellationToken)
    {
        // Built on the first call of Add and then reused by this instance. The lambda captures
        // this, so it reads ProxyTarget at call time rather than when it is created.
        var intercepted = __cachedIntercepted0 ??= args =>
        {
            // A generic ArgumentListG3 keeps each item at its declared type, so this branch needs
            // no casts.
            if (args is global::ActualLab.Interception.ArgumentListG3<global::System.String, UserInfo, global::System.Threading.CancellationToken> va)
                return ((IOnlineUserTracker)ProxyTarget!).Add(va.Item0, va.Item1, va.Item2);
            // Any list that is not the generic shape must be the object-typed ArgumentListS3, and
            // any other type makes this cast throw. Each item is then cast back to its parameter
            // type by position.
            var sa = (global::ActualLab.Interception.ArgumentListS3)args;
            return ((IOnlineUserTracker)ProxyTarget!).Add((global::System.String)sa.Item0!, (UserInfo)sa.Item1!, (global::System.Threading.CancellationToken)sa.Item2!);
        };
        // The Invocation carries this proxy, the cached Add MethodInfo, the arguments in parameter
        // order and the unpacking delegate. With these the interceptor can both inspect the call
        // and run it.
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod0, global::ActualLab.Interception.ArgumentList.New<global::System.String, UserInfo, global::System.Threading.CancellationToken>(sessionId, userInfo, cancellationToken), intercepted);
        // The field stays null until the Interceptor setter runs, so this check reports missing
        // setup as NoInterceptor instead of a NullReferenceException.
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    public global::System.Threading.Tasks.Task Remove(global::System.String sessionId, global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted1 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG2<global::System.String, global::System.Threading.CancellationToken> va)
                return ((IOnlineUserTracker)ProxyTarget!).Remove(va.Item0, va.Item1);
            var sa = (global::ActualLab.Interception.ArgumentListS2)args;
            return ((IOnlineUserTracker)ProxyTarget!).Remove((global::System.String)sa.Item0!, (global::System.Threading.CancellationToken)sa.Item1!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod1, global::ActualLab.Interception.ArgumentList.New<global::System.String, global::System.Threading.CancellationToken>(sessionId, cancellationToken), intercepted);
        // Remove returns a plain Task, so it shares __cachedIntercept0 with Add and Update. Only
        // the MethodInfo in the Invocation tells these calls apart.
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    public global::System.Threading.Tasks.Task Update(global::System.String userId, global::System.String userName, global::System.String displayName, global::System.String profilePictureDataUrl, global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted2 ??= args =>
        {
            // In the typed branch the four strings arrive typed, and the fifth item is cast back
            // to CancellationToken.
            if (args is global::ActualLab.Interception.ArgumentListG5<global::System.String, global::System.String, global::System.String, global::System.String> va)
                return ((IOnlineUserTracker)ProxyTarget!).Update(va.Item0, va.Item1, va.Item2, va.Item3, (global::System.Threading.CancellationToken)va.Item4!);
            var sa = (global::ActualLab.Interception.ArgumentListS5)args;
            return ((IOnlineUserTracker)ProxyTarget!).Update((global::System.String)sa.Item0!, (global::System.String)sa.Item1!, (global::System.String)sa.Item2!, (global::System.String)sa.Item3!, (global::System.Threading.CancellationToken)sa.Item4!);
        };
        // The five arguments are packed in declaration order, and the lambda above reads them back
        // by the same positions. Reordering either side would hand values to the wrong parameters.
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod2, global::ActualLab.Interception.ArgumentList.New<global::System.String, global::System.String, global::System.String, global::System.String, global::System.Threading.CancellationToken>(userId, userName, displayName, profilePictureDataUrl, cancellationToken), intercepted);
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    public global::System.Threading.Tasks.Task<UserInfo[]> GetOnlineUsers(global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted3 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG1<global::System.Threading.CancellationToken> va)
                return ((IOnlineUserTracker)ProxyTarget!).GetOnlineUsers(va.Item0);
            var sa = (global::ActualLab.Interception.ArgumentListS1)args;
            return ((IOnlineUserTracker)ProxyTarget!).GetOnlineUsers((global::System.Threading.CancellationToken)sa.Item0!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod3, global::ActualLab.Interception.ArgumentList.New<global::System.Threading.CancellationToken>(cancellationToken), intercepted);
        // GetOnlineUsers returns Task<UserInfo[]>, so it has its own typed interceptor delegate,
        // which the setter fills along with the Task one.
        if (__cachedIntercept3 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept3(invocation);
    }

    // Proxy properties

    ActualLab.Interception.Interceptor global::ActualLab.Interception.IProxy.Interceptor {
        // Reading the interceptor before one has been assigned throws NoInterceptor instead of
        // returning null.
        get => __interceptor is var i && i != null ? i : throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        set {
            // Null is rejected here, so the cached delegates below are never bound to a missing
            // interceptor.
            __interceptor = value ?? throw new ArgumentNullException(nameof(value));
            // There is one Intercept<T> delegate for each distinct return type: Task for Add,
            // Remove and Update, and Task<UserInfo[]> for GetOnlineUsers. Assigning a new
            // interceptor rebinds both, so later calls go to it.
            __cachedIntercept0 = __interceptor.Intercept<global::System.Threading.Tasks.Task>;
            __cachedIntercept3 = __interceptor.Intercept<global::System.Threading.Tasks.Task<UserInfo[]>>;
        }
    }

    // ActualLab.Trimming code keeper

    [global::System.Runtime.CompilerServices.ModuleInitializer]
    public static void KeepCode()
    {
        // The module initializer runs when the assembly loads. It only queues this action with
        // CodeKeeper, and the static lambda captures nothing.
        ActualLab.Trimming.CodeKeeper.AddAction(static () => {
            var k = ActualLab.Trimming.CodeKeeper.Get<ActualLab.Interception.Trimming.ProxyCodeKeeper>();
            // Pairs the interface with its proxy type so the trimming helper keeps the two linked.
            k.KeepProxy<IOnlineUserTracker,IOnlineUserTrackerProxy>();
            #pragma warning disable CA1806, CS0219
            // Refers to the parameterless constructor through FakeCallSilently so the constructor
            // is referenced from code for the trimmer.
            ActualLab.Trimming.CodeKeeper.FakeCallSilently(() => new IOnlineUserTrackerProxy());
            #pragma warning restore CA1806, CS0219

            // Asynchronous methods
            k.KeepAsyncMethod<global::System.Reactive.Unit,global::System.String,UserInfo,System.Threading.CancellationToken>("Add");
            // Each KeepAsyncMethod call lists the result type first, with Unit standing for a
            // plain Task, then the parameter types in order, keyed by method name. For Remove that
            // gives Unit, String, CancellationToken.
            k.KeepAsyncMethod<global::System.Reactive.Unit,global::System.String,System.Threading.CancellationToken>("Remove");
            k.KeepAsyncMethod<global::System.Reactive.Unit,global::System.String,global::System.String,global::System.String,global::System.String,System.Threading.CancellationToken>("Update");
            // GetOnlineUsers returns a real result, so UserInfo[] takes the place of Unit.
            k.KeepAsyncMethod<UserInfo[],System.Threading.CancellationToken>("GetOnlineUsers");
        });
    }

    // Static properties

    private static global::System.Reflection.MethodInfo __cachedMethod0 = __cachedMethod0 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IOnlineUserTracker),
        "Add", new [] {typeof(global::System.String), typeof(UserInfo), typeof(System.Threading.CancellationToken)});
    /// <summary>
    /// Each MethodInfo is looked up once per type by name and exact parameter types, so any change
    /// to an IOnlineUserTracker signature must be copied into these arrays. Index n matches
    /// __cachedIntercepted n and the method that uses both.
    /// </summary>
    private static global::System.Reflection.MethodInfo __cachedMethod1 = __cachedMethod1 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IOnlineUserTracker),
        "Remove", new [] {typeof(global::System.String), typeof(System.Threading.CancellationToken)});
    private static global::System.Reflection.MethodInfo __cachedMethod2 = __cachedMethod2 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IOnlineUserTracker),
        "Update", new [] {typeof(global::System.String), typeof(global::System.String), typeof(global::System.String), typeof(global::System.String), typeof(System.Threading.CancellationToken)});
    private static global::System.Reflection.MethodInfo __cachedMethod3 = __cachedMethod3 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IOnlineUserTracker),
        "GetOnlineUsers", new [] {typeof(System.Threading.CancellationToken)});

    // Cached interceptors & delegates

    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task> __cachedIntercept0 = null!;
    /// <summary>
    /// Only the Interceptor setter fills this field. The null! initializer only silences
    /// nullability warnings, so the explicit checks in each method are what guard against null.
    /// </summary>
    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task<UserInfo[]>> __cachedIntercept3 = null!;
    /// <summary>
    /// Backing field for the Interceptor property; it is null until the setter runs.
    /// </summary>
    private ActualLab.Interception.Interceptor? __interceptor;
    /// <summary>
    /// One unpacking delegate per method, created lazily on that method's first call. They belong
    /// to the instance because each one captures this.
    /// </summary>
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task>? __cachedIntercepted0;
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task>? __cachedIntercepted1;
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task>? __cachedIntercepted2;
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task<UserInfo[]>>? __cachedIntercepted3;

}

/// <summary>
/// Interface proxy for IUserSessionTracker with the same call path as the one above. AddUserSession
/// and RemoveUserSession share the Task interceptor, and GetUserSessions has its own.
/// </summary>
public sealed class IUserSessionTrackerProxy : global::ActualLab.Interception.Internal.InterfaceProxy, IUserSessionTracker, global::ActualLab.Fusion.IComputeService, global::ActualLab.CommandR.ICommandService, global::ActualLab.Rpc.IRpcService, global::ActualLab.Interception.IRequiresAsyncProxy, global::ActualLab.Interception.IProxy
{
    public global::System.Threading.Tasks.Task AddUserSession(global::System.String pageComponent, global::System.String userName, global::System.Threading.CancellationToken cancellationToken)
    {
        // Built lazily and cached per instance. If two threads race here, each builds an
        // equivalent delegate and either may be the one stored.
        var intercepted = __cachedIntercepted0 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG3<global::System.String, global::System.String, global::System.Threading.CancellationToken> va)
                return ((IUserSessionTracker)ProxyTarget!).AddUserSession(va.Item0, va.Item1, va.Item2);
            var sa = (global::ActualLab.Interception.ArgumentListS3)args;
            return ((IUserSessionTracker)ProxyTarget!).AddUserSession((global::System.String)sa.Item0!, (global::System.String)sa.Item1!, (global::System.Threading.CancellationToken)sa.Item2!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod0, global::ActualLab.Interception.ArgumentList.New<global::System.String, global::System.String, global::System.Threading.CancellationToken>(pageComponent, userName, cancellationToken), intercepted);
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    public global::System.Threading.Tasks.Task RemoveUserSession(global::System.String pageComponent, global::System.String userName, global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted1 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG3<global::System.String, global::System.String, global::System.Threading.CancellationToken> va)
                return ((IUserSessionTracker)ProxyTarget!).RemoveUserSession(va.Item0, va.Item1, va.Item2);
            var sa = (global::ActualLab.Interception.ArgumentListS3)args;
            return ((IUserSessionTracker)ProxyTarget!).RemoveUserSession((global::System.String)sa.Item0!, (global::System.String)sa.Item1!, (global::System.Threading.CancellationToken)sa.Item2!);
        };
        // AddUserSession and RemoveUserSession take identical parameter lists, so only
        // __cachedMethod0 versus __cachedMethod1 tells the interceptor which one was called.
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod1, global::ActualLab.Interception.ArgumentList.New<global::System.String, global::System.String, global::System.Threading.CancellationToken>(pageComponent, userName, cancellationToken), intercepted);
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    /// <summary>
    /// The result is an array of tuples, each pairing a string with an array of strings.
    /// </summary>
    public global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]> GetUserSessions(global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted2 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG1<global::System.Threading.CancellationToken> va)
                return ((IUserSessionTracker)ProxyTarget!).GetUserSessions(va.Item0);
            var sa = (global::ActualLab.Interception.ArgumentListS1)args;
            return ((IUserSessionTracker)ProxyTarget!).GetUserSessions((global::System.Threading.CancellationToken)sa.Item0!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod2, global::ActualLab.Interception.ArgumentList.New<global::System.Threading.CancellationToken>(cancellationToken), intercepted);
        // Uses __cachedIntercept2 because its tuple-array return type differs from the Task
        // returned by the other two methods.
        if (__cachedIntercept2 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept2(invocation);
    }

    // Proxy properties

    ActualLab.Interception.Interceptor global::ActualLab.Interception.IProxy.Interceptor {
        get => __interceptor is var i && i != null ? i : throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        set {
            __interceptor = value ?? throw new ArgumentNullException(nameof(value));
            __cachedIntercept0 = __interceptor.Intercept<global::System.Threading.Tasks.Task>;
            // Binds the second typed delegate, so GetUserSessions also follows a replaced
            // interceptor.
            __cachedIntercept2 = __interceptor.Intercept<global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>>;
        }
    }

    // ActualLab.Trimming code keeper

    [global::System.Runtime.CompilerServices.ModuleInitializer]
    public static void KeepCode()
    {
        ActualLab.Trimming.CodeKeeper.AddAction(static () => {
            var k = ActualLab.Trimming.CodeKeeper.Get<ActualLab.Interception.Trimming.ProxyCodeKeeper>();
            k.KeepProxy<IUserSessionTracker,IUserSessionTrackerProxy>();
            #pragma warning disable CA1806, CS0219
            ActualLab.Trimming.CodeKeeper.FakeCallSilently(() => new IUserSessionTrackerProxy());
            #pragma warning restore CA1806, CS0219

            // Asynchronous methods
            k.KeepAsyncMethod<global::System.Reactive.Unit,global::System.String,global::System.String,System.Threading.CancellationToken>("AddUserSession");
            k.KeepAsyncMethod<global::System.Reactive.Unit,global::System.String,global::System.String,System.Threading.CancellationToken>("RemoveUserSession");
            // The tuple-array result type comes first here instead of Unit, followed by the single
            // token parameter.
            k.KeepAsyncMethod<(global::System.String, global::System.String[])[],System.Threading.CancellationToken>("GetUserSessions");
        });
    }

    // Static properties

    private static global::System.Reflection.MethodInfo __cachedMethod0 = __cachedMethod0 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IUserSessionTracker),
        "AddUserSession", new [] {typeof(global::System.String), typeof(global::System.String), typeof(System.Threading.CancellationToken)});
    /// <summary>
    /// The lookup is by name and exact parameter types, so the string array here must stay in step
    /// with RemoveUserSession's signature.
    /// </summary>
    private static global::System.Reflection.MethodInfo __cachedMethod1 = __cachedMethod1 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IUserSessionTracker),
        "RemoveUserSession", new [] {typeof(global::System.String), typeof(global::System.String), typeof(System.Threading.CancellationToken)});
    private static global::System.Reflection.MethodInfo __cachedMethod2 = __cachedMethod2 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(IUserSessionTracker),
        "GetUserSessions", new [] {typeof(System.Threading.CancellationToken)});

    // Cached interceptors & delegates

    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task> __cachedIntercept0 = null!;
    /// <summary>
    /// The setter fills this field; until then GetUserSessions throws NoInterceptor.
    /// </summary>
    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>> __cachedIntercept2 = null!;
    private ActualLab.Interception.Interceptor? __interceptor;
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task>? __cachedIntercepted0;
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task>? __cachedIntercepted1;
    /// <summary>
    /// Typed to the tuple-array task so that the interceptor gets back the same result type the
    /// method declares.
    /// </summary>
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>>? __cachedIntercepted2;

}

/// <summary>
/// Class proxy that subclasses OnlineUserTracker and overrides only GetOnlineUsers, so every other
/// member of the base class runs without interception. The intercepted path ends in the base
/// implementation, not in a separate target object.
/// </summary>
public sealed class OnlineUserTrackerProxy : OnlineUserTracker, global::ActualLab.Interception.IProxy, global::ActualLab.Interception.IRequiresAsyncProxy
{
    public override global::System.Threading.Tasks.Task<UserInfo[]> GetOnlineUsers(global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted0 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG1<global::System.Threading.CancellationToken> va)
                return base.GetOnlineUsers(va.Item0);
            var sa = (global::ActualLab.Interception.ArgumentListS1)args;
            return base.GetOnlineUsers((global::System.Threading.CancellationToken)sa.Item0!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod0, global::ActualLab.Interception.ArgumentList.New<global::System.Threading.CancellationToken>(cancellationToken), intercepted);
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        // This is the only interceptor delegate in the class, since one method is proxied.
        return __cachedIntercept0(invocation);
    }

    // Proxy properties

    ActualLab.Interception.Interceptor global::ActualLab.Interception.IProxy.Interceptor {
        get => __interceptor is var i && i != null ? i : throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        // With a single return type, the setter stores the interceptor and binds the typed
        // delegate in one expression. A null value throws before either field changes.
        set => __cachedIntercept0 = (__interceptor = value ?? throw new ArgumentNullException(nameof(value)))
            .Intercept<global::System.Threading.Tasks.Task<UserInfo[]>>;
    }

    // ActualLab.Trimming code keeper

    [global::System.Runtime.CompilerServices.ModuleInitializer]
    public static void KeepCode()
    {
        ActualLab.Trimming.CodeKeeper.AddAction(static () => {
            var k = ActualLab.Trimming.CodeKeeper.Get<ActualLab.Interception.Trimming.ProxyCodeKeeper>();
            // Pairs the base class, not an interface, with its proxy type.
            k.KeepProxy<OnlineUserTracker,OnlineUserTrackerProxy>();
            #pragma warning disable CA1806, CS0219
            ActualLab.Trimming.CodeKeeper.FakeCallSilently(() => new OnlineUserTrackerProxy());
            #pragma warning restore CA1806, CS0219

            // Asynchronous methods
            k.KeepAsyncMethod<UserInfo[],System.Threading.CancellationToken>("GetOnlineUsers");
        });
    }

    // Static properties

    private static global::System.Reflection.MethodInfo __cachedMethod0 = __cachedMethod0 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(OnlineUserTracker),
        "GetOnlineUsers", new [] {typeof(System.Threading.CancellationToken)});

    // Cached interceptors & delegates

    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task<UserInfo[]>> __cachedIntercept0 = null!;
    /// <summary>
    /// Backing field for the Interceptor property; it is null until the setter assigns it.
    /// </summary>
    private ActualLab.Interception.Interceptor? __interceptor;
    /// <summary>
    /// Created on the first call of GetOnlineUsers and kept for later calls on this instance.
    /// </summary>
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task<UserInfo[]>>? __cachedIntercepted0;

}

/// <summary>
/// Class proxy that subclasses UserSessionTracker and intercepts only GetUserSessions. Other base
/// members run directly.
/// </summary>
public sealed class UserSessionTrackerProxy : UserSessionTracker, global::ActualLab.Interception.IProxy, global::ActualLab.Interception.IRequiresAsyncProxy
{
    public override global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]> GetUserSessions(global::System.Threading.CancellationToken cancellationToken)
    {
        var intercepted = __cachedIntercepted0 ??= args =>
        {
            if (args is global::ActualLab.Interception.ArgumentListG1<global::System.Threading.CancellationToken> va)
                return base.GetUserSessions(va.Item0);
            var sa = (global::ActualLab.Interception.ArgumentListS1)args;
            return base.GetUserSessions((global::System.Threading.CancellationToken)sa.Item0!);
        };
        var invocation = new global::ActualLab.Interception.Invocation(this, __cachedMethod0, global::ActualLab.Interception.ArgumentList.New<global::System.Threading.CancellationToken>(cancellationToken), intercepted);
        if (__cachedIntercept0 == null)
            throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        return __cachedIntercept0(invocation);
    }

    // Proxy properties

    ActualLab.Interception.Interceptor global::ActualLab.Interception.IProxy.Interceptor {
        get => __interceptor is var i && i != null ? i : throw ActualLab.Interception.Internal.Errors.NoInterceptor();
        // Stores the interceptor and binds the one tuple-array delegate. A null value leaves both
        // fields unchanged and throws.
        set => __cachedIntercept0 = (__interceptor = value ?? throw new ArgumentNullException(nameof(value)))
            .Intercept<global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>>;
    }

    // ActualLab.Trimming code keeper

    [global::System.Runtime.CompilerServices.ModuleInitializer]
    public static void KeepCode()
    {
        ActualLab.Trimming.CodeKeeper.AddAction(static () => {
            var k = ActualLab.Trimming.CodeKeeper.Get<ActualLab.Interception.Trimming.ProxyCodeKeeper>();
            // Pairs UserSessionTracker with its proxy so the trimming helper keeps the subclass
            // and its override.
            k.KeepProxy<UserSessionTracker,UserSessionTrackerProxy>();
            #pragma warning disable CA1806, CS0219
            ActualLab.Trimming.CodeKeeper.FakeCallSilently(() => new UserSessionTrackerProxy());
            #pragma warning restore CA1806, CS0219

            // Asynchronous methods
            k.KeepAsyncMethod<(global::System.String, global::System.String[])[],System.Threading.CancellationToken>("GetUserSessions");
        });
    }

    // Static properties

    private static global::System.Reflection.MethodInfo __cachedMethod0 = __cachedMethod0 = ActualLab.Interception.Internal.ProxyHelper.GetMethodInfo(typeof(UserSessionTracker),
        "GetUserSessions", new [] {typeof(System.Threading.CancellationToken)});

    // Cached interceptors & delegates

    private Func<ActualLab.Interception.Invocation, global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>> __cachedIntercept0 = null!;
    /// <summary>
    /// Stays null until the setter runs, and the getter then throws NoInterceptor.
    /// </summary>
    private ActualLab.Interception.Interceptor? __interceptor;
    /// <summary>
    /// Unpacking delegate for GetUserSessions, created on the first call and reused by this
    /// instance.
    /// </summary>
    private Func<ActualLab.Interception.ArgumentList, global::System.Threading.Tasks.Task<(global::System.String, global::System.String[])[]>>? __cachedIntercepted0;

}

#pragma warning restore IL2046, IL2091
#pragma warning restore CA1010, CA1064, CA2211, MA0160
