/*
 * When the connection opens, it asks the front server for the lobby address; the answer starts the
 * lobby connection and then closes this one. A normal close and an error both go to
 * OnConnectionLost.
 */
using System;
using System.Collections.Generic;
using BestHTTP.WebSocket;

// front server: tells where the lobby server is
public class NetFront : SyriRelNetBase<NetFront>
{
	protected override void RegistDispatcher()
	{
		base.RegistDispatcher();
		PushProtocol(NetProtocol.LobbyAddress, Recv_LobbyAddress);
	}

	protected override void OnOpen(WebSocket ws)
	{
		base.OnOpen(ws);
		Send_LobbyAddress();
	}

	protected override void OnClosed(WebSocket ws, UInt16 code, string message)
	{
		OnConnectionLost(ws);
	}

	protected override void OnError(WebSocket ws, Exception ex)
	{
		OnConnectionLost(ws);
	}

	public void Send_LobbyAddress()
	{
		if (!BeginPacket()) return;
		EndPacket(NetProtocol.LobbyAddress, true);
	}

	void Recv_LobbyAddress(string bodyString)
	{
		// The block is ended before the result is checked, so a failed answer still releases it.
		EndBlock();
		List<object> body = DeserializeObjectToList(bodyString);
		if (!IsResultSuccess(ToInt32(body[0]), "T_ERROR_UNKNOWN")) return;

		SyriRelNetBase<NetLobby>.Instance.Connect(ToString(body[1]), ToInt32(body[2]), 0);
		// Set before Close, so that this deliberate closing does not show the disconnect message.
		disconnectReserved = true;
		Close();
	}
}
