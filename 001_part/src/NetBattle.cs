using System;
using BestHTTP.WebSocket;

// battle server (its messages are issue 9's)
public class NetBattle : SyriRelNetBase<NetBattle>
{
	protected override void OnOpen(WebSocket ws)
	{
		base.OnOpen(ws);
		BeginPing();
	}

	protected override void OnClosed(WebSocket ws, UInt16 code, string message)
	{
		if (!disconnectReserved)
			ShowCloseMsgAndGoToFirst();
	}

	protected override void OnError(WebSocket ws, Exception ex)
	{
		if (!disconnectReserved)
			ShowCloseMsgAndGoToFirst();
	}

	public void Send_BattleExit()
	{
		throw new NotImplementedException();
	}

	public void Send_BattleReady()
	{
		throw new NotImplementedException();
	}

	public void Send_Move(Pawn pawn)
	{
		throw new NotImplementedException();
	}
}
