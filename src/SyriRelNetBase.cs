/*
 * A generic singleton MonoBehaviour base that exchanges framed binary packets with a server over a
 * WebSocket. Outgoing values are collected between BeginPacket and EndPacket, serialized to a JSON
 * array, optionally gzipped and then encrypted according to the protocol's ProtocolInfo, and sent
 * in an AsyncNet.Packet. Incoming binary frames take the reverse path and are dispatched by
 * protocol number through msgHandler. The ping coroutine, Send_PingClient and Recv_PingClient
 * share lastPing, pingSent and ping. Connect must run before anything is sent, since each new
 * socket is wired up and the handler table rebuilt there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using BestHTTP.WebSocket;

public abstract class SyriRelNetBase<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Cleared by Destory, so the next Instance access searches the scene again or creates a new
    /// object.
    /// </summary>
    protected static T _instance = null;

    public static GameObject root
    {
        get { return Instance.gameObject; }
    }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                CreateInstance();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Returns the existing instance, else adopts a T already in the scene, else creates a
    /// GameObject named after T and adds the component; in both cases the object survives scene
    /// loads.
    /// </summary>
    public static T CreateInstance()
    {
        if (_instance != null) return _instance;

        T inst = (T)FindObjectOfType(typeof(T));
        if (null == _instance && null != inst)
        {
            _instance = inst;
            DontDestroyOnLoad(inst.gameObject);
        }
        if (_instance != null) return _instance;

        GameObject obj = new GameObject();
        obj.name = typeof(T).ToString();

        _instance = obj.AddComponent<T>();
        DontDestroyOnLoad(obj);

        return _instance;
    }

    /// <summary>
    /// A scene-placed component becomes the singleton only when none exists yet; otherwise the
    /// existing instance is left in place.
    /// </summary>
    protected virtual void Awake()
    {
        CreateInstance();
    }

    /// <summary>
    /// Stops the ping loop and closes the socket before dropping the singleton reference.
    /// </summary>
    public virtual void Destory()
    {
        if (coPing != null)
        {
            StopCoroutine(coPing);
            coPing = null;
        }
        if (ws != null)
        {
            ws.Close();
            ws = null;
        }
        _instance = null;
    }

    protected WebSocket ws;
    public bool connected { get; protected set; }
    public string host { get; protected set; }
    public int port { get; protected set; }
    public Action onConnected;
    /// <summary>
    /// Passed as triedCount when the parameterless Connect reconnects.
    /// </summary>
    public int connectionErrorCount = 0;

    /// <summary>
    /// When true, a closed or failed socket does not trigger the disconnect message; Connect resets
    /// it to false.
    /// </summary>
    public bool disconnectReserved { get; set; }

    public NetProtocol protocolBlocked { get; protected set; }
    /// <summary>
    /// While set, BeginPacket refuses new packets unless told to ignore it; protocolBlocked records
    /// which request started the wait.
    /// </summary>
    public bool block { get; protected set; }

    public int ping { get; protected set; }
    public DateTime  lastPing { get; protected set; }
    public bool pingSent { get; protected set; }

    /// <summary>
    /// Values for the packet being built; non-null only between a successful BeginPacket and
    /// EndPacket, which also makes a second BeginPacket fail until the first is sent.
    /// </summary>
    private List<object> sendPacket;
    private Coroutine coPing;

    /// <summary>
    /// Keyed by protocol number; the compress and encrypt flags here are used both when sending and
    /// when receiving that protocol.
    /// </summary>
    protected Dictionary<int, ProtocolInfo> msgHandler = new Dictionary<int, ProtocolInfo>();

    public float pingIntervalSec = 5;

    /// <summary>
    /// Runs for every new socket from Connect; clearing first matters because PushProtocol uses
    /// Dictionary.Add, which throws on a key that is already present.
    /// </summary>
    protected virtual void RegistDispatcher()
    {
        msgHandler.Clear();

        ws.OnOpen += OnOpen;
        ws.OnMessage += OnMessageReceived;
        ws.OnBinary += OnBinaryMessageReceived;
        ws.OnClosed += OnClosed;
        ws.OnError += OnError;

        PushProtocol(NetProtocol.PingClient, Recv_PingClient);
        PushProtocol(NetProtocol.PingServer, Recv_PingServer);
    }

    /// <summary>
    /// Defaults mean uncompressed but encrypted; registering the same protocol twice throws.
    /// </summary>
    protected void PushProtocol(NetProtocol protocol, Action<string> fn, bool compress = false, bool encrypt = true)
    {
        var ti = new ProtocolInfo();
        ti.Set(protocol, fn, compress, encrypt);

        msgHandler.Add(ti.protocol, ti);
    }

    public void Connect(string host, int port, int triedCount)
    {
        if (IsConnected())
        {
            Close();
        }

        disconnectReserved = false;
        block = false;

        this.host = host;
        this.port = port;

        string url = string.Format("ws://{0}:{1}", host, port);
        ws = new WebSocket(new Uri(url));
        RegistDispatcher();
        ws.Open();
    }

    /// <summary>
    /// Drops any ping loop and half-built packet left from the previous socket so sending starts
    /// clean.
    /// </summary>
    protected virtual void OnOpen(WebSocket ws)
    {
        StopPing();
        sendPacket = null;
    }

    protected abstract void OnClosed(WebSocket ws, UInt16 code, string message);
    protected virtual void OnMessageReceived(WebSocket ws, string message)
    {

    }
    protected abstract void OnError(WebSocket ws, Exception ex);

    /// <summary>
    /// Frames for unknown protocols, or for ones registered with a null handler as EndPacket does
    /// for send-only protocols, are dropped. The body is decrypted first and then gunzipped or read
    /// as UTF-8, the reverse of EndPacket's order; any failure drops the message without calling
    /// the handler.
    /// </summary>
    protected virtual void OnBinaryMessageReceived(WebSocket webSocket, byte[] message)
    {
        AsyncNet.Packet packet = new AsyncNet.Packet(message);
        ProtocolInfo info = null;
        if (msgHandler.TryGetValue(packet.protocol, out info) == false )
        {
            return;
        }

        if (info.fn == null)
        {
            return;
        }

        string bodyString = string.Empty;

        byte[] decrytData = packet.GetBodyBytes();
        try
        {
            if (info.encrypt == true)
                decrytData = CryptoNet.decrypt(decrytData, Defines.cipherKey, Defines.cipherIV);

            // 풀기

            if (info.compress == true)
                bodyString = Decompress(decrytData);
            else
                bodyString = Encoding.UTF8.GetString(decrytData);
        }
        catch (Exception e)
        {
            return;
        }

        info.fn(bodyString);
    }

    /// <summary>
    /// Reconnects to the last host and port.
    /// </summary>
    public void Connect()
    {
        Connect(host, port, this.connectionErrorCount);
    }

    /// <summary>
    /// Sends close code 1000 only if the socket is open; with no socket it just clears
    /// disconnectReserved.
    /// </summary>
    public void Close()
    {
        if (null == ws)
        {
            disconnectReserved = false;
            return;
        }

        if ( true == ws.IsOpen)
        {
            ws.Close(1000, "client time out");
            ws = null;
        }

        block = false;
    }

    public bool IsConnected()
    {
        if (null == ws)
            return false;

        return ws.IsOpen;
    }

    /// <summary>
    /// Does nothing while not connected. The protocol id and optional body go into a packet created
    /// with 4096, the header is rewritten once the body is in, and only the bytes up to position
    /// are sent.
    /// </summary>
    public void Send(NetProtocol protocol, byte[] body = null)
    {
        if (!IsConnected()) return;

        AsyncNet.Packet packet = new AsyncNet.Packet(4096);

        packet.SetProtocol((short)protocol);

        if (body != null && body.Length > 0)
        {
            packet.Push(body);
        }

        packet.RewriteHeader();

        ws.Send(packet.buffer, 0, (ulong)packet.position);
    }

    /// <summary>
    /// Shows the waiting UI until EndBlock hides it and clears the flag.
    /// </summary>
    public void BeginBlock(NetProtocol protocol)
    {
        protocolBlocked = protocol;
        block = true;
        UIManager.ShowWating();
    }

    public void EndBlock()
    {
        block = false;
        UIManager.HideWating();
    }

    /// <summary>
    /// Returns false, after which PushPacket calls are ignored, while a blocking request is pending
    /// (unless ignoreBlock) or another packet is still being built; callers must check it before
    /// pushing and calling EndPacket.
    /// </summary>
    protected bool BeginPacket(bool ignoreBlock = false)
    {
        if (!ignoreBlock && block) return false;

        if (null != sendPacket)
        {

            return false;
        }

        sendPacket = new List<object>();

        return true;
    }

    protected void PushPacket(object obj)
    {
        if (null == sendPacket) return;

        sendPacket.Add(obj);
    }

    /// <summary>
    /// Only x and y are sent, each multiplied by Defines.toIntForPacket and rounded; ToPos rebuilds
    /// the vector with z set to 0.
    /// </summary>
    protected void PushPacket(Vector3 vec)
    {
        if (null == sendPacket) return;

        int[] factor = {
                Mathf.RoundToInt(vec.x * Defines.toIntForPacket)
                , Mathf.RoundToInt(vec.y * Defines.toIntForPacket)
            };

        sendPacket.Add(factor);
    }

    /// <summary>
    /// Scaled and rounded like positions, so the precision is limited to 1 /
    /// Defines.toIntForPacket.
    /// </summary>
    protected void PushPacket(float data)
    {
        if (null == sendPacket) return;

        sendPacket.Add(Mathf.RoundToInt(data * Defines.toIntForPacket));
    }

    protected void PushPacket(int data)
    {
        if (null == sendPacket) return;

        sendPacket.Add(data);
    }

    protected void PushPacket(long data)
    {
        if (null == sendPacket) return;

        sendPacket.Add(data);
    }

    /// <summary>
    /// Sent as whole milliseconds since the Unix epoch in UTC, e.g. one day after the epoch becomes
    /// 86400000; ToDateTime reverses this.
    /// </summary>
    protected void PushPacket(DateTime data)
    {
        if (null == sendPacket) return;

        DateTime utcTime = data.ToUniversalTime();
        long ms = (long)utcTime.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;  //JS에서 날짜처리를 위해

        sendPacket.Add(ms);
    }

    /// <summary>
    /// Static, so there is one flag per type T; it stays set from the first disconnect message
    /// until the scene change, so repeated close or error events show the message once.
    /// </summary>
    private static bool isProcessingClosed = false;
    protected static void ShowCloseMsgAndGoToFirst()
    {
        if (isProcessingClosed == true)
            return;

        isProcessingClosed = true;
        UIManager.BlockScreen(true);

        UIManager.ShowMsgDisconnected(Tm.Text("T_UI_DISCONNECTED"), 3, OnDoneShowCloseMsg);
    }

    // the current socket closed or failed: unless that was reserved, back to the first scene; a replaced socket's is ignored
    protected void OnConnectionLost(WebSocket ws)
    {
        if (this.ws != null && ws != this.ws)
            return;
        if (!disconnectReserved)
            ShowCloseMsgAndGoToFirst();
    }

    /// <summary>
    /// The coroutine is started on Instance because a static method cannot start one itself.
    /// </summary>
    protected static void OnDoneShowCloseMsg()
    {
        Instance.StartCoroutine(OnGotoFirstScene());
    }

    /// <summary>
    /// Fades out for 0.5 s and waits as long, then releases the guard and the screen block so a
    /// later disconnect can be handled again.
    /// </summary>
    private static IEnumerator OnGotoFirstScene()
    {
        UIManager.Fade(FadeType.Out, 0.5f, null);

        yield return new WaitForSeconds(0.5f);

        isProcessingClosed = false;
        UIManager.BlockScreen(false);

        SyriRelSingleton<SceneManager>.Instance.GoToFirstScene();
    }

    /// <summary>
    /// A protocol with no entry gets a null-handler entry with default flags, so any reply to it is
    /// dropped on receipt. Values serialize to a JSON array, e.g. PushPacket(5) then
    /// PushPacket("a") gives [5,"a"], and are compressed before they are encrypted. sendPacket is
    /// cleared before sending so the next BeginPacket succeeds. Without a begun packet only the
    /// header goes out.
    /// </summary>
    protected void EndPacket(NetProtocol protocol, bool block)
    {
        if (null != sendPacket)
        {

            ProtocolInfo info = null;
            if (!msgHandler.TryGetValue((int)protocol, out info))
            {
                PushProtocol(protocol, null);
                info = msgHandler[(int)protocol];
            }

            var sendString = JsonConvert.SerializeObject(sendPacket);
            sendPacket = null;

            byte[] gzipData;

            if (info.compress == true)
                gzipData = Compress(sendString);
            else
                gzipData = Encoding.UTF8.GetBytes(sendString);

            if (info.encrypt == true)
                gzipData = CryptoNet.encrypt(gzipData, Defines.cipherKey, Defines.cipherIV);

            Send(protocol, gzipData);
        }
        else
        {

            Send(protocol, null);
        }

        if (block)
        {
            BeginBlock(protocol);
        }
    }

    /// <summary>
    /// Finish writes the gzip trailer before the stream is rewound and copied out in full;
    /// StreamWriter writes UTF-8 here, matching Decompress.
    /// </summary>
    public byte[] Compress(string text)
    {
        if (null == text) return null;

        using (Stream memoryStream = new MemoryStream())
        {
            using (GZipOutputStream zipStream = new GZipOutputStream(memoryStream))
            {
                using (StreamWriter sw = new StreamWriter(zipStream))
                {
                    sw.Write(text);
                    sw.Flush();
                    zipStream.Finish();

                    byte[] compressed = new byte[memoryStream.Length];
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.Read(compressed, 0, compressed.Length);
                    return compressed;
                }
            }
        }
    }

    /// <summary>
    /// Null input gives an empty string; otherwise the bytes are gunzipped and read as UTF-8 to the
    /// end.
    /// </summary>
    public string Decompress(byte[] bytes)
    {
        if (null == bytes) return string.Empty;

        using (Stream memoryStream = new MemoryStream(bytes))
        {
            using (GZipInputStream sr = new GZipInputStream(memoryStream))
            {
                using (StreamReader sr2 = new StreamReader(sr, Encoding.UTF8))
                {
                    return sr2.ReadToEnd();
                }
            }
        }
    }


    /// <summary>
    /// A value that is not a string gives null rather than a conversion.
    /// </summary>
    public string ToString(object data)
    {
        return data as string;
    }

    public float ToSingle(object data)
    {
        return Convert.ToSingle(data);
    }

    public bool ToBoolean(object data)
    {
        return Convert.ToBoolean(data);
    }

    public int ToInt32(object data)
    {
        return Convert.ToInt32(data);
    }

    public long ToInt64(object data)
    {
        return Convert.ToInt64(data);
    }

    /// <summary>
    /// Inverse of PushPacket(DateTime): the epoch has unspecified kind, which ToLocalTime treats as
    /// UTC, e.g. 86400000 is one day after the epoch, shown in local time.
    /// </summary>
    public DateTime ToDateTime(object data)
    {
        long milisec = ToInt64(data);
        DateTime date = new DateTime(1970, 1, 1).AddMilliseconds(milisec).ToLocalTime();

        return date;
    }

    /// <summary>
    /// Reverses PushPacket(Vector3): the first two entries are multiplied by
    /// Defines.toFloatFromPacket and z is 0.
    /// </summary>
    public Vector3 ToPos(object arg)
    {
        List<object> packets = arg as List<object>;
        return new Vector3(
            Convert.ToInt32(packets[0]) * Defines.toFloatFromPacket,
            Convert.ToInt32(packets[1]) * Defines.toFloatFromPacket,
            0f
        );
    }

    public List<object> DeserializeObjectToList(string bodyString)
    {
        return JsonConvert.DeserializeObject<List<object>>(bodyString);
    }

    /// <summary>
    /// A result of 1 means success. Otherwise, if showMessage is set, the text key comes from
    /// NetErrors and falls back to deaultErrorMsgKey when NetErrors has no entry or an empty key,
    /// while its callback is kept. Text containing {0} gets the code, e.g. "Error {0}" with result
    /// 7 shows "Error 7". With no key, no dialog is shown; the result is false either way.
    /// </summary>
    public bool IsResultSuccess(int result, string deaultErrorMsgKey = "", bool showMessage = true)
    {
        if (result == 1) return true;

        if (showMessage == true)
        {
            var msg = NetErrors.GetErrorMsgInfo(result);
            var msgKey = string.Empty;
            Action callback = null;

            if (msg != null)
            {
                msgKey = msg.textKey;
                callback = msg.callback;
            }

            if (msg == null || string.IsNullOrEmpty(msg.textKey))
            {
                msgKey = deaultErrorMsgKey;
            }

            if (!string.IsNullOrEmpty(msgKey))
            {
                var text = Tm.Text(msgKey);
                if (text.IndexOf("{0}") >= 0)
                    text = string.Format(text, result);

                UIManager.Verify(text, callback);
            }
        }

        return false;
    }

    /// <summary>
    /// With no loop running it returns without touching ping state; otherwise it clears pingSent so
    /// a restarted loop does not count the old unanswered ping.
    /// </summary>
    public void StopPing()
    {
        if (coPing == null) return;

        StopCoroutine(coPing);
        coPing = null;
        lastPing = DateTime.UtcNow;

        pingSent = false;
    }

    /// <summary>
    /// At most one ping loop runs at a time.
    /// </summary>
    public void BeginPing()
    {
        if (coPing != null) return;

        coPing = StartCoroutine(ProcPing());
    }

    /// <summary>
    /// On each tick, a ping still unanswered and more than one interval old closes the socket;
    /// otherwise a new ping is sent. With 5 s, a ping sent on one tick and unanswered by the next,
    /// just over 5 s later, causes the close.
    /// </summary>
    IEnumerator ProcPing()
    {
        while (true)
        {
            yield return new WaitForSeconds(pingIntervalSec);

            if (pingSent && (DateTime.UtcNow - lastPing).TotalSeconds > pingIntervalSec)
            {

                Close();
            }
            else
            {

                Send_PingClient();
            }
        }
    }

    /// <summary>
    /// Ignores the block flag so pings still go out while a blocking request is pending, but fails
    /// while another packet is being built; the send time is recorded for the round trip.
    /// </summary>
    public void Send_PingClient()
    {
        if (!BeginPacket(true)) return;

        EndPacket(NetProtocol.PingClient, false);

        lastPing = DateTime.UtcNow;
        pingSent = true;
    }

    /// <summary>
    /// The round trip is measured from lastPing in milliseconds and clamped to at least 1.
    /// </summary>
    void Recv_PingClient(string bodyString)
    {
        TimeSpan timeSpan = DateTime.UtcNow - lastPing;

        pingSent = false;

        ping = Convert.ToInt32(timeSpan.TotalMilliseconds);
        if (ping <= 0) ping = 1;
    }

    public void Send_PingServer()
    {
        if (!BeginPacket(true)) return;

        EndPacket(NetProtocol.PingServer, false);
    }

    /// <summary>
    /// A ping started by the server is answered by sending PingServer back.
    /// </summary>
    void Recv_PingServer(string bodyString)
    {
        Send_PingServer();
    }
}
