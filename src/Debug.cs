/*
 * A static facade that forwards logging, drawing, break and assert calls to Unity's and .NET's
 * debug APIs, prefixing each text log with the current time. Every method carries
 * Conditional("UNITY_DEBUG"), so a call and its argument expressions are removed from any caller
 * compiled without that symbol, while the two properties and WhoCalledMe are always compiled in.
 * The NetLog group also uses WhoCalledMe to add the name of the method that called it.
 */
using System;
using UnityEngine;
using System.Diagnostics;

public class Debug
{
    /// <summary>
    /// A .NET DateTime format for the prefix on every text log; "HH" is a 24-hour clock, so 2:05:09
    /// PM prints as 14:05:09. It is public and mutable, and a change affects every later log.
    /// </summary>
    public static string timeFormat = "HH:mm:ss";
    
    /// <summary>
    /// Not conditional, so reads and writes of this property stay in builds without UNITY_DEBUG.
    /// </summary>
    public static bool developerConsoleVisible
    {
        get { return UnityEngine.Debug.developerConsoleVisible;}
        set { UnityEngine.Debug.developerConsoleVisible = value; }
    }

    public static bool isDebugBuild
    {
        get { return UnityEngine.Debug.isDebugBuild; }
    }
    /// <summary>
    /// Inside this class UnityEngine.Debug is always fully qualified, because an unqualified Debug
    /// here names this class.
    /// </summary>
    [Conditional("UNITY_DEBUG")]
    public static void Break()
    {
        UnityEngine.Debug.Break();
    }
    [Conditional("UNITY_DEBUG")]
    public static void ClearDeveloperConsole()
    {
        UnityEngine.Debug.ClearDeveloperConsole();
    }
    [Conditional("UNITY_DEBUG")]
    public static void DebugBreak()
    {
        UnityEngine.Debug.DebugBreak();
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawLine(Vector3 start, Vector3 end)
    {
        UnityEngine.Debug.DrawLine(start,end);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        UnityEngine.Debug.DrawLine(start,end,color);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawLine(Vector3 start, Vector3 end, Color color,float duration)
    {
        UnityEngine.Debug.DrawLine(start,end,color,duration);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawLine(Vector3 start, Vector3 end, Color color,float duration,bool depthTest)
    {
        UnityEngine.Debug.DrawLine(start,end,color,duration,depthTest);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawRay(Vector3 start, Vector3 dir)
    {
        UnityEngine.Debug.DrawRay(start,dir);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawRay(Vector3 start, Vector3 dir, Color color)
    {
        UnityEngine.Debug.DrawRay(start,dir,color);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawRay(Vector3 start, Vector3 dir, Color color,float duration)
    {
        UnityEngine.Debug.DrawRay(start,dir,color,duration);
    }
    [Conditional("UNITY_DEBUG")]
    public static void DrawRay(Vector3 start, Vector3 dir, Color color,float duration,bool depthTest)
    {
        UnityEngine.Debug.DrawRay(start,dir,color,duration,depthTest);
    }
    [Conditional("UNITY_DEBUG")]
    public static void Log(object message)
    {
        // A null message formats as an empty string, giving a line of just the time and a trailing
        // space, such as "14:05:09 ".
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.Log(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void Log(object message, UnityEngine.Object context)
    {
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.Log(result, context);
    }

    [Conditional("UNITY_DEBUG")]
    public static void LogFormat(string format, params object[] args)
    {
        // The caller's format is expanded first, and a malformed brace pattern throws
        // FormatException here. Its result is then passed as an argument, not a format, so braces
        // in the expanded text are not read a second time.
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.Log(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.Log(result, context);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogError(object message)
    {
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.LogError(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogError(object message, UnityEngine.Object context)
    {
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.LogError(result, context);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogErrorFormat(string format, params object[] args)
    {
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.LogError(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogErrorFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.LogError(result, context);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogWarning(object message)
    {
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.LogWarning(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogWarning(object message, UnityEngine.Object context)
    {
        string result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), message);
        UnityEngine.Debug.LogWarning(result, context);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogWarningFormat(string format, params object[] args)
    {
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.LogWarning(result);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogWarningFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var tempFormat = string.Format(format, args);
        var result = string.Format("{0} {1}", DateTime.Now.ToString(timeFormat), tempFormat);
        UnityEngine.Debug.LogWarning(result, context);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogException(Exception exception)
    {
        // Exceptions are forwarded without the time prefix that the message overloads add.
        UnityEngine.Debug.LogException(exception);
    }
    [Conditional("UNITY_DEBUG")]
    public static void LogException(Exception exception,UnityEngine.Object context)
    {
        UnityEngine.Debug.LogException(exception,context);
    }

    [Conditional("UNITY_DEBUG")]
    public static void Assert(bool condition)
    {
        // System.Diagnostics.Debug.Assert is itself conditional on DEBUG, so an assert fires only
        // when both UNITY_DEBUG and DEBUG are defined.
        System.Diagnostics.Debug.Assert(condition);
    }
    [Conditional("UNITY_DEBUG")]
    public static void Assert(bool condition, string message)
    {
        System.Diagnostics.Debug.Assert(condition,message);
    }
    [Conditional("UNITY_DEBUG")]
    public static void Assert(bool condition, string message, string details)
    {
        System.Diagnostics.Debug.Assert(condition,message,details);
    }
    [Conditional("UNITY_DEBUG")]
    public static void Assert(bool condition, string message, string details, object[] args)
    {
        // The details string is used as a format, and args fills its placeholders.
        System.Diagnostics.Debug.Assert(condition, message, details,args);
    }

    #region NetLog
    /// <summary>
    /// c#编写的网络日志
    /// </summary>
    [Conditional("UNITY_DEBUG")]
    public static void NetLog()
    {
        // WhoCalledMe(1) resolves to the method that called NetLog, so a call from a method Foo
        // logs "14:05:09 [Net] Foo".
        string result = string.Format("{0} [Net] {1}", DateTime.Now.ToString(timeFormat), WhoCalledMe(1));
        UnityEngine.Debug.Log(result);
    }

    [Conditional("UNITY_DEBUG")]
    public static void NetLog(byte ret, ushort wm, byte successValue = 1)
    {
        // For example, ret 0 and wm 3 from a method Foo give "14:05:09 [Net] Foo : ret[0] wm[3]".
        string responseMsg = string.Format("{0} [Net] {1} : ret[{2}] wm[{3}]", new object[]
        {
            DateTime.Now.ToString(timeFormat),
            WhoCalledMe(1),
            ret,
            wm
        });
        // Any ret other than successValue, which defaults to 1, is raised to a warning. With the
        // default, ret 0 or 2 warns and ret 1 logs normally.
        if (ret != successValue)
        {
            UnityEngine.Debug.LogWarning(responseMsg);
        }
        else
        {
            UnityEngine.Debug.Log(responseMsg);
        }
    }
    [Conditional("UNITY_DEBUG")]
    public static void NetLog(string format, params object[] args)
    {
        // The same two-step formatting as LogFormat, with the caller's name placed between the
        // "[Net]" tag and the message.
        var tempFormat = string.Format(format, args);
        string result = string.Format("{0} [Net] {1} : {2}", DateTime.Now.ToString(timeFormat), WhoCalledMe(1), tempFormat);
        UnityEngine.Debug.Log(result);
    }   
    /// <summary>
    /// Not conditional, so it runs in every build. It returns only the bare method name, without
    /// the declaring type or parameters, so overloads and same-named methods in different classes
    /// look alike.
    /// </summary>
    public static string WhoCalledMe(int beforeStep = 1)
    {
        StackTrace st = new StackTrace();

        // Frame 0 is this method, and frame beforeStep is the method that called it. Adding 1
        // skips one level further, so when NetLog passes 1, frame 2 is NetLog's own caller.
        // beforeStep must keep the index within the stack depth, since GetFrame returns null past
        // the end and the next line would then throw.
        StackFrame sf = st.GetFrame(beforeStep + 1);

        System.Reflection.MethodBase theMethod = sf.GetMethod();

        return theMethod.Name;
    }
    #endregion

}
