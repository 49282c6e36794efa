// Stand-in for BestHTTP (not available here): a WebSocket over ClientWebSocket whose events reach the game in Engine.Step.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
	public class WebSocket
	{
		public Action<WebSocket> OnOpen;
		public Action<WebSocket, string> OnMessage;
		public Action<WebSocket, byte[]> OnBinary;
		public Action<WebSocket, UInt16, string> OnClosed;
		public Action<WebSocket, Exception> OnError;

		readonly Uri uri;
		readonly ClientWebSocket ws = new ClientWebSocket();
		Task queue = Task.CompletedTask;
		int ended;
		volatile bool closing;
		UInt16 closeCode;
		string closeMessage;

		public WebSocket(Uri uri)
		{
			this.uri = uri;
		}

		public bool IsOpen { get { return !closing && ws.State == WebSocketState.Open; } }

		public void Open()
		{
			Task.Run(Receive);
		}

		async Task Receive()
		{
			try
			{
				await ws.ConnectAsync(uri, CancellationToken.None);
				Engine.Post(() => { if (OnOpen != null) OnOpen(this); });
				byte[] buf = new byte[8192];
				MemoryStream ms = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						UInt16 code = (UInt16)(r.CloseStatus ?? (WebSocketCloseStatus)1005);
						string reason = r.CloseStatusDescription ?? "";
						if (ws.State == WebSocketState.CloseReceived)
							Enqueue(() => ws.CloseOutputAsync((WebSocketCloseStatus)code, reason, CancellationToken.None));
						End(() => { if (OnClosed != null) OnClosed(this, code, reason); });
						return;
					}
					ms.Write(buf, 0, r.Count);
					if (!r.EndOfMessage)
						continue;
					byte[] data = ms.ToArray();
					ms.SetLength(0);
					if (r.MessageType == WebSocketMessageType.Binary)
						Engine.Post(() => { if (OnBinary != null) OnBinary(this, data); });
					else
					{
						string text = Encoding.UTF8.GetString(data);
						Engine.Post(() => { if (OnMessage != null) OnMessage(this, text); });
					}
				}
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		void Fail(Exception e)
		{
			if (closing)
				End(() => { if (OnClosed != null) OnClosed(this, closeCode, closeMessage); });
			else
				End(() => { if (OnError != null) OnError(this, e); });
		}

		void End(Action raise)
		{
			if (Interlocked.Exchange(ref ended, 1) == 0)
				Engine.Post(raise);
		}

		void Enqueue(Func<Task> send)
		{
			lock (ws)
				queue = queue.ContinueWith(async _ =>
				{
					try { await send(); }
					catch (Exception e) { Fail(e); }
				}).Unwrap();
		}

		public void Send(byte[] buffer, ulong offset, ulong count)
		{
			byte[] data = new byte[count];
			Array.Copy(buffer, (long)offset, data, 0, (long)count);
			Enqueue(() => ws.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None));
		}

		public void Close()
		{
			Close(1000, "");
		}

		public void Close(UInt16 code, string message)
		{
			if (closing)
				return;
			closeCode = code;
			closeMessage = message;
			closing = true;
			if (ws.State != WebSocketState.Open)
				ws.Abort();
			Enqueue(() => ws.CloseOutputAsync((WebSocketCloseStatus)code, message, CancellationToken.None));
			Task.Delay(2000).ContinueWith(_ => ws.Abort());
		}
	}
}
